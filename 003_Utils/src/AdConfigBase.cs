/*
 * Holds the ad settings, each read from remote config and falling back to a virtual default that a
 * subclass may override. Numeric settings are read as ints under short keys. Interstitial
 * locations and interstitial order are parsed from strings of letter codes. Awake puts the
 * instance in the static field, and callers reach the active configuration through that field.
 */
using UnityEngine;

public abstract class AdConfigBase : MonoBehaviour
{
	public static AdConfigBase instance;

	// Interstitials
	private const float DEFAULT_INTERSTITIAL_AD_INTERVAL = 0f;
	private const int DEFAULT_INTERSTITIAL_AD_START_LEVEL = 0;
	/// <summary>
	/// Used whenever remote config gives no usable location string: level-end and manual
	/// interstitials are on, and scene-start interstitials are off.
	/// </summary>
	private const AdManager.InterstitialLocation DEFAULT_INTERSTITIAL_LOCATIONS = AdManager.InterstitialLocation.LEVEL_END | AdManager.InterstitialLocation.MANUAL;
	private static readonly AdManager.InterstitialType[] DEFAULT_INTERSTITIAL_ORDER = new AdManager.InterstitialType[] { AdManager.InterstitialType.BANNER, AdManager.InterstitialType.VIDEO };

	// Rewarded
	private const float DEFAULT_REWARDED_AD_INTERSTITIAL_SILENCE_TIME = 30f;

	// Banners
	private const float DEFAULT_BANNER_REFRESH_INTERVAL = 60f;

	private void Awake()
	{
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	public float GetInterstitialAdInterval()
	{
		// The remote value is read as an int, and the default is cast down before it is passed. So
		// a subclass default of 2.5 seconds is sent as 2, and the returned float is a whole
		// number.
		return RemoteConfigManager.instance.GetInt("inter-interval", (int)GetDefaultInterstitialAdInterval());
	}

	public virtual float GetDefaultInterstitialAdInterval()
	{
		return DEFAULT_INTERSTITIAL_AD_INTERVAL;
	}

	public int GetInterstitialAdStartLevel()
	{
		return RemoteConfigManager.instance.GetInt("inter-level", GetDefaultInterstitialAdStartLevel());
	}

	public virtual int GetDefaultInterstitialAdStartLevel()
	{
		return DEFAULT_INTERSTITIAL_AD_START_LEVEL;
	}

	public AdManager.InterstitialLocation GetInterstitialLocations()
	{
		// "none" is also the fallback handed to GetString. So the explicit text "none" and an
		// empty string both lead to the subclass default, as does a missing key if GetString
		// returns that fallback.
		string locationString = RemoteConfigManager.instance.GetString("inter-location", "none");
		if (locationString == "none" || locationString.Length == 0)
			return GetDefaultInterstitialLocations();

		AdManager.InterstitialLocation locations = AdManager.InterstitialLocation.NONE;
		// Each known letter adds one flag: s, e or m. Other characters are skipped. For "ez" the
		// result is LEVEL_END alone. A string with no known letter returns NONE, not the default.
		for (int i = 0; i < locationString.Length; i++)
		{
			AdManager.InterstitialLocation location;
			switch (locationString[i])
			{
				case 's':
					location = AdManager.InterstitialLocation.SCENE_START;
					break;

				case 'e':
					location = AdManager.InterstitialLocation.LEVEL_END;
					break;

				case 'm':
					location = AdManager.InterstitialLocation.MANUAL;
					break;

				default:
					continue;
			}

			// Setting a flag that is already present changes nothing, so repeated letters such as
			// "ee" are harmless.
			if ((locations & location) == AdManager.InterstitialLocation.NONE)
				locations |= location;
		}

		return locations;
	}

	public virtual AdManager.InterstitialLocation GetDefaultInterstitialLocations()
	{
		return DEFAULT_INTERSTITIAL_LOCATIONS;
	}

	public float GetRewardedAdInterstitialSilenceTime()
	{
		// This is read as a whole number in the same way as the interstitial interval, under its
		// own key.
		return RemoteConfigManager.instance.GetInt("inter-silence", (int)GetDefaultRewardedAdInterstitialSilenceTime());
	}

	public virtual float GetDefaultRewardedAdInterstitialSilenceTime()
	{
		return DEFAULT_REWARDED_AD_INTERSTITIAL_SILENCE_TIME;
	}

	public float GetManualBannerRefreshInterval()
	{
		return RemoteConfigManager.instance.GetInt("banner-interval", (int)GetDefaultManualBannerRefreshInterval());
	}

	public virtual float GetDefaultManualBannerRefreshInterval()
	{
		return DEFAULT_BANNER_REFRESH_INTERVAL;
	}

	public virtual bool HasSeparateInterstitialZones()
	{
		return false;
	}

	public AdManager.InterstitialType[] GetInterstitialOrder()
	{
		string typeString = RemoteConfigManager.instance.GetString("inter-order", "none");
		// An empty or "none" value falls back just like the location setting above.
		if (typeString == "none" || typeString.Length == 0)
			return GetDefaultInterstitialOrder();

		System.Collections.Generic.List<AdManager.InterstitialType> types = new System.Collections.Generic.List<AdManager.InterstitialType>();
		// b and v map to BANNER and VIDEO in order, and repeats are kept, so "vbb" gives VIDEO,
		// BANNER, BANNER. Unknown letters are logged and dropped.
		for (int i = 0; i < typeString.Length; i++)
		{
			if (typeString[i] == 'b')
				types.Add(AdManager.InterstitialType.BANNER);
			else if (typeString[i] == 'v')
				types.Add(AdManager.InterstitialType.VIDEO);
			else
				Debug.LogError("Encountered unexpected character '" + typeString[i] + "' in remote config for interstitial order.");
		}

		// Unlike the location parser, a string with no valid letters falls back to the default
		// order rather than returning an empty result.
		return types.Count > 0 ? types.ToArray() : GetDefaultInterstitialOrder();
	}

	public virtual AdManager.InterstitialType[] GetDefaultInterstitialOrder()
	{
		return DEFAULT_INTERSTITIAL_ORDER;
	}

	/// <summary>
	/// These remaining settings are not read from remote config; only a subclass override changes
	/// them.
	/// </summary>
	public virtual bool IsAggressive()
	{
		return true;
	}

	public virtual float GetNonAggressiveDelay()
	{
		return 180f;
	}

	public virtual bool IsKillSwitchEnabled()
	{
		return true;
	}

	public virtual bool RequiresManualBannerRefresh()
	{
		return false;
	}
}
