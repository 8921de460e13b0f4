namespace Events.Notifications
{
	/// <summary>
	/// Raised when the standard notifications have been scheduled again.
	/// </summary>
	public class RescheduleNotifications : IGameEvent
	{
		
	}
}
