namespace Events.Core
{
	/// <summary>
	/// Raised just before Init, when a scene has loaded or restarted.
	/// </summary>
	public class PreInit : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised when a scene has loaded or restarted and every object is in place.
	/// </summary>
	public class Init : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised when the game scene is about to restart.
	/// </summary>
	public class End : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised once per frame, before the other Updates that listen for it.
	/// </summary>
	public class PreUpdate : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised when a new play session starts.
	/// </summary>
	public class SessionStart : IGameEvent
	{
		
	}
}
