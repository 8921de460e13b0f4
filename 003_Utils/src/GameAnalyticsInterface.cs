/*
 * Forwards the game's analytics calls to the GameAnalytics Unity SDK. It converts the game's enums
 * into the SDK's and joins the parts of custom events with colons into design event ids. Init
 * first starts the SDK through the nested listener, then tries to bind the native Android
 * GameAnalytics class. That class is kept in GA and used only for ad impression events. The
 * monetization, journey, query and red-flag calls are all built on the multi-part SendCustomEvent
 * overloads; the last three pass whole seconds of playtime as the event value.
 */
using UnityEngine;
using System;
using GameAnalyticsSDK;

public class GameAnalyticsInterface : IAnalyticsProviderInterface
{
    /// <summary>
    /// Handle to the native Android class. It stays null if creating it throws in Init, and
    /// SendCustomAdImpressionEvent then logs an error and sends nothing.
    /// </summary>
    AndroidJavaClass GA;

    private void Awake()
    {
        // Hands this component to Analytics.AddProvider as soon as it wakes, before Init has run.
        Analytics.AddProvider(this);
    }

    public override void Init()
    {
        // On iOS the listener starts the SDK only after the tracking prompt is answered; on other
        // platforms it starts the SDK at once.
        var listener = new GameAnalyticsListener();
        listener.Init();

        try
        {
            GA = new AndroidJavaClass("com.gameanalytics.sdk.GameAnalytics");
        }
        catch (Exception ex)
        {
            Debug.LogError("Could not initialized native GA object: " + ex);
        }
    }

    public override string GetName()
    {
        return "GameAnalytics";
    }

    public override void SendCustomEvent(string param1, int value = 1)
    {
        // A null id becomes an empty string here. In the multi-part overloads below, string
        // interpolation turns a null part into an empty segment instead, so ("Shop", null) gives
        // "Shop:".
        GameAnalytics.NewDesignEvent(param1 ?? "", value);
    }

    public override void SendCustomEvent(string param1, string param2, int value = 1)
    {
        // The parts are joined with colons into one design event id, so ("Level", "Retry", 2)
        // sends "Level:Retry" with value 2.
        GameAnalytics.NewDesignEvent($"{param1}:{param2}", value);
    }

    public override void SendCustomEvent(string param1, string param2, string param3, int value = 1)
    {
        GameAnalytics.NewDesignEvent($"{param1}:{param2}:{param3}", value);
    }

    public override void SendCustomEvent(string param1, string param2, string param3, string param4, int value = 1)
    {
        GameAnalytics.NewDesignEvent($"{param1}:{param2}:{param3}:{param4}", value);
    }

    public override void SendCustomEvent(string param1, string param2, string param3, string param4, string param5, int value = 1)
    {
        GameAnalytics.NewDesignEvent($"{param1}:{param2}:{param3}:{param4}:{param5}", value);
    }

    public override void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, int value = 1)
    {
        GameAnalytics.NewProgressionEvent(ConvertProgressionStatus(status), param1, value);
    }

    public override void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, string param2, int value = 1)
    {
        GameAnalytics.NewProgressionEvent(ConvertProgressionStatus(status), param1, param2, value);
    }

    public override void SendProgressionEvent(Analytics.ProgressionStatus status, string param1, string param2, string param3, int value = 1)
    {
        GameAnalytics.NewProgressionEvent(ConvertProgressionStatus(status), param1, param2, param3, value);
    }

    public override void SendRewardedAdRequest(string zoneName)
    {
        // Sends "Monetization:RewardedAd:<zone>:Request" with value 1. The Start and Finish calls
        // below differ only in the last part.
        SendCustomEvent("Monetization", "RewardedAd", zoneName, "Request", 1);
    }

    public override void SendRewardedAdStart(string zoneName)
    {
        SendCustomEvent("Monetization", "RewardedAd", zoneName, "Start", 1);
    }

    public override void SendRewardedAdFinish(string zoneName)
    {
        SendCustomEvent("Monetization", "RewardedAd", zoneName, "Finish", 1);
    }

    public override void SendInterstitialAdStart()
    {
        // Interstitials carry no zone, so this id has three parts.
        SendCustomEvent("Monetization", "InterstitialAd", "Start", 1);
    }

    public override void SendIap(string currency, decimal price, string itemType, string itemId, string cartType)
    {
        // The price is sent in hundredths, and the cast cuts toward zero: 4.99 becomes 499, and
        // 0.999 becomes 99.
        GameAnalytics.NewBusinessEvent(currency, (int) (price * 100), itemType, itemId, cartType);
    }

    public override void SendError(string message)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);
    }

    public override void SendResourceEvent(Analytics.ResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
    {
        GameAnalytics.NewResourceEvent(ConvertResourceFlowType(flowType), currency, amount, itemType, itemId);
    }

    public override void SendJourneyEvent(string name)
    {
        // The value is playtime in whole seconds, cut by the cast: at 125.9 seconds this sends
        // "Journey:<name>" with 125.
        SendCustomEvent("Journey", name, (int) PlaytimeManager.instance.GetPlaytimeSeconds());
    }

    public override void SendQueryEvent(string queryName, string stateName)
    {
        SendCustomEvent("Query", queryName, stateName, (int) PlaytimeManager.instance.GetPlaytimeSeconds());
    }

    public override void SendRedFlagEvent(string name, string type)
    {
        SendCustomEvent("RedFlags", name, type, (int) PlaytimeManager.instance.GetPlaytimeSeconds());
    }

    public override void SendCustomAdImpressionEvent(string zoneName, Analytics.AdZoneType adZoneType, string currency, decimal revenue)
    {
        // Revenue is scaled to millionths and cast to long, so 0.0025 becomes 2500. The zone name
        // fills the ad unit id.
        string impressionData = JsonUtility.ToJson(new CustomAdImpressionData
        {
            adunit_id = zoneName,
            currency = currency,
            precision = 1,
            adunit_format = GetAdZoneTypeString(adZoneType),
            network_class_name = "com.google.ads.mediation.admob.AdMobAdapter",
            revenue = (long) (revenue * 1000000)
        });

        if (!String.IsNullOrEmpty(impressionData))
        {
            // This is checked only after the JSON is built. A null GA means the native class could
            // not be bound in Init.
            if (GA == null)
            {
                Debug.LogError("GA is null");
                return;
            }
            GA.CallStatic("addImpressionAdMobEvent", "1.0", impressionData);
        }
        else
        {
            Debug.LogError("Impression data empty");
        }
    }

    static GAProgressionStatus ConvertProgressionStatus(Analytics.ProgressionStatus status)
    {
        switch (status)
        {
            // WIN maps to the SDK's Complete. Any value other than the three listed logs an error
            // and is reported as Fail.
            case Analytics.ProgressionStatus.START:
                return GAProgressionStatus.Start;
            case Analytics.ProgressionStatus.WIN:
                return GAProgressionStatus.Complete;
            case Analytics.ProgressionStatus.FAIL:
                return GAProgressionStatus.Fail;
            default:
                Debug.LogError("Could not convert progression status " + status + " to GA");
                return GAProgressionStatus.Fail;
        }
    }

    static GAResourceFlowType ConvertResourceFlowType(Analytics.ResourceFlowType type)
    {
        switch (type)
        {
            // Unknown flow types log an error and fall back to Source.
            case Analytics.ResourceFlowType.SOURCE:
                return GAResourceFlowType.Source;
            case Analytics.ResourceFlowType.SINK:
                return GAResourceFlowType.Sink;
            default:
                Debug.LogError("Could not convert resource flow type " + type + " to GA");
                return GAResourceFlowType.Source;
        }
    }

    static string GetAdZoneTypeString(Analytics.AdZoneType adZoneType)
    {
        switch (adZoneType)
        {
            // REWARDED is sent as "REWARDED_VIDEO". Any unlisted zone type becomes "BANNER"
            // without an error.
            case Analytics.AdZoneType.BANNER:
                return "BANNER";
            case Analytics.AdZoneType.REWARDED:
                return "REWARDED_VIDEO";
            case Analytics.AdZoneType.INTERSTITIAL:
                return "INTERSTITIAL";
            default:
                return "BANNER";
        }    
    }

    /// <summary>
    /// Links the tracking-authorization answer to SDK start-up, so on iOS the SDK is initialized
    /// only after the prompt.
    /// </summary>
    public class GameAnalyticsListener : IGameAnalyticsATTListener
    {
        public void Init()
        {
            // On iPhone, Initialize is left to whichever callback answers the request below.
            // Returning here keeps the SDK from starting twice.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                GameAnalytics.RequestTrackingAuthorization(this);
                return;
            }

            GameAnalytics.Initialize();
        }

        // Whatever the tracking answer, GameAnalytics is initialized once it is given.
        public void GameAnalyticsATTListenerNotDetermined()
        {
            GameAnalytics.Initialize();
        }

        public void GameAnalyticsATTListenerRestricted()
        {
            GameAnalytics.Initialize();
        }

        public void GameAnalyticsATTListenerDenied()
        {
            GameAnalytics.Initialize();
        }

        public void GameAnalyticsATTListenerAuthorized()
        {
            GameAnalytics.Initialize();
        }
    }

    [Serializable]
    public class CustomAdImpressionData
    {
        public string adunit_id;
        public string currency;
        public int precision;
        public string adunit_format;
        public string network_class_name;
        public long revenue;
    }
}
