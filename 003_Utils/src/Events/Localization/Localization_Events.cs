namespace Events.Localization
{
	/// <summary>
	/// Raised when the selected locale has changed.
	/// </summary>
	public class LocaleChanged : IGameEvent
	{
		
	}
}
