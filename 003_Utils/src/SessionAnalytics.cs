/// <summary>
/// Sends engagement analytics for session starts, the starting hour, and levels played per session,
/// with numbers formatted as two digits.
/// </summary>
public static class SessionAnalytics
{
    public static void OnSessionTime(int hour, int value)
    {
        Analytics.SendCustomEvent("Engagement", "Session", "Hour", hour.ToString("D2"), value);
    }

    public static void OnSessionStart(int sessionNum, int value)
    {
        // Sessions above 99 are dropped, which keeps the D2 label at two digits; session 7 is sent
        // as 07.
        if (sessionNum > 99)
        {
            return;
        }
        
        Analytics.SendCustomEvent("Engagement", "Session", "Start", sessionNum.ToString("D2"), value);
    }

    public static void OnSessionLevel(int sessionNum)
    {
        if (sessionNum > 99)
        {
            return;
        }
        
        Analytics.SendCustomEvent("Session", "Level", sessionNum.ToString("D2"), AnalyticsExtensionsBase.instance.GetSessionEventValue());
    }
}
