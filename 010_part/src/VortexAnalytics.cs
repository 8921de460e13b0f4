/// <summary>
/// Sends Ready, Impression and Click as custom analytics events in the Vortex category, keyed by
/// game id and ad id, each with value 1.
/// </summary>
public static class VortexAnalytics
{
  public static void OnVortexAdReady(string gameId, string adId)
  {
    Analytics.SendCustomEvent("Vortex", gameId, "Ready", adId, 1);
  }

  public static void OnVortexAdImpression(string gameId, string adId)
  {
    Analytics.SendCustomEvent("Vortex", gameId, "Impression", adId, 1);
  }

  public static void OnVortexAdClick(string gameId, string adId)
  {
    Analytics.SendCustomEvent("Vortex", gameId, "Click", adId, 1);
  }
}
