namespace Events.Progression
{
	/// <summary>
	/// Raised when the player starts playing the loaded level.
	/// </summary>
	public class Start : IGameEvent
	{
		
	}
}
