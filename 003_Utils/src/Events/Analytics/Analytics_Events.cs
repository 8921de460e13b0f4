namespace Events.Analytics
{
	/// <summary>
	/// Raised on Init after new remote config values have arrived.
	/// </summary>
	public class RemoteConfigReceived : IGameEvent
	{
		
	}
}
