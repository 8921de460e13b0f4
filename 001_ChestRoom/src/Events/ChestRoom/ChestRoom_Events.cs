namespace Events.ChestRoom {
	/// <summary>
	/// A key has been picked up in a level.
	/// </summary>
	public class AddKey : IGameEvent {
	}

	/// <summary>
	/// A key has been spent on opening a chest.
	/// </summary>
	public class ConsumeKey : IGameEvent {
	}

	/// <summary>
	/// The keys have been refilled after a rewarded ad.
	/// </summary>
	public class RefillKey : IGameEvent {
	}
}
