namespace Events.DataStorage
{
	/// <summary>
	/// Raised when saves have been loaded from the cloud.
	/// </summary>
	public class CloudSaveLoaded : IGameEvent
	{
		
	}
}
