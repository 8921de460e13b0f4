namespace Events.UI
{
	/// <summary>
	/// A full-screen UI now hides the game world.
	/// </summary>
	public class WorldOccluded : IGameEvent
	{
		
	}

	/// <summary>
	/// The game world is visible again.
	/// </summary>
	public class WorldNoLongerOccluded : IGameEvent
	{
		
	}
}
