/// <summary>
/// Sends analytics custom events for notifications. Each authorization outcome sends one event
/// under "Authorization" with a count of 1. The received and responded calls each send two events,
/// one tagged with the context ID and one with the content ID.
/// </summary>
public static class NotificationAnalytics
{
    public static void OnEligible()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "Eligible", 1);
    }
    public static void OnAuthorized()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "Authorized", 1);
    }
    public static void OnUnnecessary()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "Unnecessary", 1);
    }
    public static void OnDeclined()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "Declined", 1);
    }
    public static void OnDeclinedLater()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "DeclinedLater", 1);
    }
    public static void OnAuthorizedLater()
    {
        Analytics.SendCustomEvent("Notification", "Authorization", "AuthorizedLater", 1);
    }
    /// <summary>
    /// A single receipt is counted twice, once per ID, so context and content totals can be read
    /// separately.
    /// </summary>
    public static void OnReceived(string contextId, string contentId)
    {
        Analytics.SendCustomEvent("Notification", "Context", "Received", contextId, 1);
        Analytics.SendCustomEvent("Notification", "Content", "Received", contentId, 1);
    }
    public static void OnResponded(string contextId, string contentId)
    {
        Analytics.SendCustomEvent("Notification", "Context", "Responded", contextId, 1);
        Analytics.SendCustomEvent("Notification", "Content", "Responded", contentId, 1);
    }
}
