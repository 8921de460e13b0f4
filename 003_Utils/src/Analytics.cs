/*
 * Static facade that fans each analytics call out to every registered provider. Providers register
 * through AddProvider, and the loading queue later calls Init, which initializes each of them.
 * Most public methods either forward directly through CallForEachProvider or build a fixed custom
 * event from their arguments. Progression events come from EventManager listeners and carry the
 * level id supplied by AnalyticsExtensionsBase. Every send is skipped while
 * AnalyticsExtensionsBase reports analytics as inactive, and an exception from one provider is
 * logged without stopping the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Analytics : MonoBehaviour
{
    #region EventEnums

    public enum GemSource
    {
        IAP,
        LEVEL_REWARD,
        CHALLENGE_REWARD,
        BONUS,
        BONUS_AD,
        AD,
        CHEST,
        SOCIAL,
        ROULETTE,
        DAILY,
        DAILY_MISSION,
    }

    public enum GemSink
    {
        SKIN,
    }

    public enum ProgressionStatus
    {
        START,
        WIN,
        FAIL,
    }

    public enum ResourceFlowType
    {
        SOURCE,
        SINK,
    }

    public enum AdZoneType
    {
        BANNER,
        REWARDED,
        INTERSTITIAL,
    }

    #endregion

    private static bool wasBonusLevel;
	private static bool wasChallengeLevel;

    /// <summary>
    /// Level id cached at progression start, so the matching Win or Fail reports the same level.
    /// </summary>
    private static string currentLevelId;

	/// <summary>
	/// Static list shared by all callers and created on the first AddProvider call.
	/// </summary>
	private static List<IAnalyticsProviderInterface> providers;

	private void Start ()
	{
		// In debug builds on a device, Init and the progression listeners are never set up. In the
		// editor and in release builds they are.
		if (Debug.isDebugBuild && !Application.isEditor) return;

        ResourceManager.instance.AddToLoadingQueue(Init, GetType());

		EventManager.instance.AddListener<Events.Progression.Start> (this, OnStart);
		EventManager.instance.AddListener<Events.Progression.Fail> (this, OnFail);
		EventManager.instance.AddListener<Events.Progression.Win> (this, OnWin);
	}

	private static void Init ()
	{
		DDebug.Assert (providers != null && providers.Count > 0, "No analytics providers present");
		CallForEachProvider (i => i.Init ());
	}

	public static void AddProvider (IAnalyticsProviderInterface provider)
	{
		// Created lazily, so providers can register at any point, even before this component's
		// Start.
		if (providers == null) providers = new List<IAnalyticsProviderInterface> ();
		providers.Add (provider);
	}

	/** EVENTS **/

	public static void SendCustomEvent (string param1, int value = 1)
	{
		CallForEachProvider (i => i.SendCustomEvent (param1, value));
	}

	public static void SendCustomEvent (string param1, string param2, int value = 1)
	{
		CallForEachProvider (i => i.SendCustomEvent (param1, param2, value));
	}

	public static void SendCustomEvent (string param1, string param2, string param3, int value = 1)
	{
		CallForEachProvider (i => i.SendCustomEvent (param1, param2, param3, value));
	}

	public static void SendCustomEvent (string param1, string param2, string param3, string param4, int value = 1)
	{
        CallForEachProvider(i => i.SendCustomEvent(param1, param2, param3, param4, value));
    }

    public static void SendCustomEvent(string param1, string param2, string param3, string param4, string param5, int value = 1)
    {
        CallForEachProvider(i => i.SendCustomEvent(param1, param2, param3, param4, param5, value));
    }

    /** PROGRESSION EVENTS **/
    public static void SendProgressionEvent (ProgressionStatus status, string param1, int value = 1)
	{
		CallForEachProvider (i => i.SendProgressionEvent (status, param1, value));
	}

	public static void SendProgressionEvent (ProgressionStatus status, string param1, string param2, int value = 1)
	{
		CallForEachProvider (i => i.SendProgressionEvent (status, param1, param2, value));
	}

	public static void SendProgressionEvent (ProgressionStatus status, string param1, string param2, string param3, int value = 1)
	{
		CallForEachProvider (i => i.SendProgressionEvent (status, param1, param2, param3, value));
	}

	/** JOURNEY **/
	public static void SendJourneyEvent (string name)
	{
		CallForEachProvider (i => i.SendJourneyEvent (name));
	}

	/** QUERY **/
	public static void SendQueryEvent (string queryName, string stateName)
	{
		CallForEachProvider (i => i.SendQueryEvent (queryName, stateName));
	}

	/** RED FLAG **/
	public static void SendRedFlagEvent (string name, string type)
	{
		CallForEachProvider (i => i.SendRedFlagEvent (name, type));
	}

	public static void SendButtonPressed (string name)
	{
		SendCustomEvent ("UI", "Button", name);
	}

	public static void SendScreenTime (string name, float time)
	{
		// Only the rounded-down seconds are sent, under the screen's name.
		SendCustomEvent ("UI", "ScreenTime", name, (int) time);
	}

    public static void SendShare()
    {
        SendCustomEvent("Social", "Share");
    }

    public static void SendInstagram()
    {
        SendCustomEvent("Social", "Instagram");
    }

    /** PREFERENCES **/
    public static void SendPreferenceChange(string preference, bool state)
    {
        // Booleans are turned into "On" or "Off", so both overloads report a string value.
        string stateString = state ? "On" : "Off";
        SendCustomEvent ("Preferences", preference, stateString);
	}

	public static void SendPreferenceChange (string preference, string value)
	{
		SendCustomEvent ("Preferences", preference, value);
	}

	/** ADS AND MONETIZATION **/
	public static void SendRewardedAdRequest (string zoneName)
	{
		CallForEachProvider (i => i.SendRewardedAdRequest (zoneName));
	}

	public static void SendRewardedAdStart (string zoneName)
	{
		CallForEachProvider (i => i.SendRewardedAdStart (zoneName));
	}

	public static void SendRewardedAdFinish (string zoneName)
	{
		CallForEachProvider (i => i.SendRewardedAdFinish (zoneName));
	}

	public static void SendInterstitialAdStart ()
	{
		CallForEachProvider (i => i.SendInterstitialAdStart ());
	}

	public static void SendCustomAdImpressionEvent (string zoneName, AdZoneType adZoneType, string currency, decimal revenue)
	{
		CallForEachProvider (i => i.SendCustomAdImpressionEvent (zoneName, adZoneType, currency, revenue));
	}

    public static void SendIapStart(string itemType, string itemId, string cartType)
    {
        // Each IAP step is a custom event built from itemId, cartType and the step name, valued by
        // GetIapEventValue. itemType is not part of it.
        SendCustomEvent("Monetization", "Iap", itemId, cartType, "Start", AnalyticsExtensionsBase.instance.GetIapEventValue());
    }

    public static void SendIapSuccess(string itemType, string itemId, string cartType, string currency, decimal price)
    {
        SendCustomEvent("Monetization", "Iap", itemId, cartType, "Success", AnalyticsExtensionsBase.instance.GetIapEventValue());
        // A success also passes currency and price to every provider through SendIap.
        SendIap(currency, price, itemType, itemId, cartType);
    }

    public static void SendIapFail(string itemType, string itemId, string cartType)
    {
        SendCustomEvent("Monetization", "Iap", itemId, cartType, "Fail", AnalyticsExtensionsBase.instance.GetIapEventValue());
    }

    /** ERROR **/
    public static void SendError (string message)
	{
		CallForEachProvider (i => i.SendError(message));
	}

	/** RESOURCES **/

	public static void SendEarnGems (long amount, GemSource source)
	{
		// Every source maps to itemType "Default" plus its own itemId. For example, 50 gems from
		// CHEST become a SOURCE resource event of 50 "Gem" with itemId "Chest".
		string itemType, itemId;

		switch (source)
		{
			case GemSource.IAP:
				itemType = "Default";
				itemId = "IAP";
				break;
			case GemSource.LEVEL_REWARD:
				itemType = "Default";
				itemId = "LevelReward";
				break;
			case GemSource.CHALLENGE_REWARD:
				itemType = "Default";
				itemId = "ChallengeReward";
				break;
			case GemSource.BONUS:
                itemType = "Default";
				itemId = "Bonus";
				break;
            case GemSource.BONUS_AD:
                itemType = "Default";
				itemId = "BonusAd";
				break;
			case GemSource.AD:
				itemType = "Default";
				itemId = "Ad";
				break;
            case GemSource.CHEST:
                itemType = "Default";
                itemId = "Chest";
                break;
            case GemSource.SOCIAL:
                itemType = "Default";
                itemId = "Social";
                break;
            case GemSource.ROULETTE:
                itemType = "Default";
                itemId = "Roulette";
                break;
            case GemSource.DAILY:
                itemType = "Default";
                itemId = "Daily";
                break;
            case GemSource.DAILY_MISSION:
                itemType = "Default";
                itemId = "DailyMission";
                break;
            // An enum value without a case sends nothing.
            default: return;
		}

		CallForEachProvider (i => i.SendResourceEvent (ResourceFlowType.SOURCE, "Gem", amount, itemType, itemId));
	}

	public static void SendSpendGems (long amount, GemSink sink)
	{
		string itemType, itemId;

		switch (sink)
		{
			case GemSink.SKIN:
				itemType = "Default";
				itemId = "Skin";
				break;
			// As with sources, a sink without a case sends nothing.
			default: return;
		}

		CallForEachProvider (i => i.SendResourceEvent (ResourceFlowType.SINK, "Gem", amount, itemType, itemId));
	}


	/** PROGRESSION **/

	private static void OnStart()
	{
        // Fetched once at level start and reused by Win and Fail.
        currentLevelId = AnalyticsExtensionsBase.instance.GetCurrentLevelId();
        SendProgressionEvent(ProgressionStatus.START);
	}
		
	private static void OnWin()
    {
        SendProgressionEvent(ProgressionStatus.WIN);
	}

	private static void OnFail()
    {
        SendProgressionEvent(ProgressionStatus.FAIL);
    }

    private static void SendProgressionEvent(ProgressionStatus progressionStatus)
    {
        if (currentLevelId == "") currentLevelId = AnalyticsExtensionsBase.instance.GetCurrentLevelId();
        SendProgressionEvent(progressionStatus, currentLevelId);
    }

    private static void SendIap (string currency, decimal price, string itemType, string itemId, string cartType)
	{
		CallForEachProvider (i => i.SendIap (currency, price, itemType, itemId, cartType));
	}

	private static void CallForEachProvider (Action<IAnalyticsProviderInterface> action)
	{
        // Checked on every call, so a subclass returning false from IsAnalyticsActive silences all
        // providers at once.
        if (!AnalyticsExtensionsBase.instance.IsAnalyticsActive()) return;

        for (int i = 0; i < providers.Count; i++)
        {
			// Each provider runs in its own try block, so if one throws, the error is logged with
			// its type and the loop moves on to the next.
			try
			{
                action (providers[i]);
			}
			catch (Exception e)
			{
				// A null entry throws as soon as the action uses it and is logged here as "null".
				if (providers [i] == null) Debug.LogError ("Error sending event for provider \"null\": " + e);
				else Debug.LogError ("Error sending event for provider \"" + providers [i].GetType () + "\": " + e);
            }
        }
    }
}
