namespace Events.Monetization
{
	/// <summary>
	/// Raised when the no-ads product has been bought or restored.
	/// </summary>
	public class NoAdsPurchased : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised when the store prices have been loaded.
	/// </summary>
	public class PricesLoaded : IGameEvent
	{
		
	}

	/// <summary>
	/// Raised when a rewarded ad has been shown.
	/// </summary>
	public class RewardedAdStarted : IGameEvent
	{
		
	}
}
