/*
 * Game event carrying a single float progress value.
 */
namespace Events.Progression
{
	public class LevelProgressChanged : IGameEvent
	{
		public readonly float progress;
	}
}
