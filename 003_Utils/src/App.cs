/*
 * Exposes the settings of one AppConfig asset through static getters, so any code can read them
 * without holding a reference to this component. Awake copies the Inspector-assigned asset into a
 * static field that every getter reads, so a call made before some App instance has run Awake
 * meets a null config. Most getters pass a value straight through; a few combine flags, one lets
 * remote config override a local default, and the locale list is resolved against the localization
 * settings.
 */
#nullable disable
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class App : MonoBehaviour
{
	public enum Store
	{
		UNDEFINED, APP_STORE, GOOGLE_PLAY, CAFE_BAZAAR, MYKET
	}

	[SerializeField] AppConfig config;

	/// <summary>
	/// Shared by every static getter; a later App instance's Awake replaces it with that instance's
	/// asset.
	/// </summary>
	private static AppConfig currentConfig;

	private void Awake()
	{
		currentConfig = config;
	}

	public static Store GetTargetStore()
	{
		return currentConfig.TargetStore;
	}

	public static bool AreAdsEnabled()
	{
		return currentConfig.Ads;
	}

	/// <summary>
	/// Banner ads need both the master Ads flag and the banner flag, so turning Ads off disables
	/// every ad type at once.
	/// </summary>
	public static bool AreBannerAdsEnabled()
	{
		return currentConfig.Ads && currentConfig.BannerAds;
	}

	public static bool AreInterstitialAdsEnabled()
	{
		return currentConfig.Ads && currentConfig.InterstitialAds;
	}

	public static bool IsCrossPromotionEnabled()
	{
		return currentConfig.CrossPromotion;
	}

	public static int GetCrossPromotionLevelIncrement()
	{
		return currentConfig.CrossPromotionLevelIncrement;
	}

	public static string GetIOSAppId()
	{
		return currentConfig.IOSAppId;
	}

	public static bool AreIapsEnabled()
	{
		return currentConfig.Iap;
	}

	/// <summary>
	/// The shop only counts as enabled when in-app purchases are enabled as well.
	/// </summary>
	public static bool IsShopEnabled()
	{
		return currentConfig.Shop && currentConfig.Iap;
	}

	public static bool RequireInternetConnection()
	{
		// The remote key "force-internet" wins when present; the local setting, which is false
		// whenever no target store is set, is only the fallback.
		return RemoteConfigManager.instance.GetBool("force-internet", currentConfig.RequireInternetConnection);
	}

	public static bool IsOverrideRemoteConfigProviderEnabled()
	{
		return currentConfig.OverrideRemoteConfigProvider;
	}

	public static Color GetTransitionColor()
	{
		return currentConfig.TransitionColor;
	}

	public static Color GetSignatureColor()
	{
		return currentConfig.SignatureColor;
	}

	public static AnimationCurve GetUiElasticEase()
	{
		return currentConfig.UiElasticEase;
	}

	public static string GetInstagramId()
	{
		return currentConfig.InstagramId;
	}

	public static ShaderVariantCollection[] GetAdditionalShaderVariantCollections()
	{
		return currentConfig.AdditionalShaderVariantCollections;
	}

	public static DJoystick.Config GetJoystickConfig()
	{
		return currentConfig.JoystickConfig;
	}

	public static bool IsRecordMode()
	{
		return currentConfig.RecordMode;
	}

	public static bool IsDebugDrawEnabled()
	{
		return currentConfig.DebugDraw;
	}

	public static bool IsCursorEnabled()
	{
		return currentConfig.Cursor;
	}

	public static List<Locale> GetEnabledLocales()
	{
		// Config names with no matching available locale are skipped, so the result can be shorter
		// than the config list, or empty if none match.
		List<Locale> locales = new List<Locale>();
		for (int i = 0; i < currentConfig.EnabledLocales.Count; i++)
		{
			Locale locale = FindLocale(currentConfig.EnabledLocales[i].LocaleName);
			if (locale != null)
			{
				locales.Add(locale);
			}
		}
		return locales;
	}

	public static bool IsDynamicResolutionEnabled()
	{
		return currentConfig.DynamicResolutionEnabled;
	}

	public static float GetDynamicResolutionMinAcceptableInGameDpi()
	{
		return currentConfig.DynamicResolutionMinAcceptableInGameDpi;
	}

	public static float GetDynamicResolutionMinAcceptableUiDpi()
	{
		return currentConfig.DynamicResolutionMinAcceptableUiDpi;
	}

	public static float GetDynamicResolutionTargetFrameTimeBudgetPercent()
	{
		return currentConfig.DynamicResolutionTargetFrameTimeBudgetPercent;
	}

	public static float GetDynamicResolutionMaxDpi()
	{
		return currentConfig.DynamicResolutionMaxDpi;
	}

	public static bool IsHighFrameRateSupported()
	{
		return currentConfig.HighFrameRateSupport;
	}

	public static bool ShouldPreventDeviceSleeping()
	{
		return currentConfig.PreventDeviceSleeping;
	}

	public static AppConfig.ShortcutsConfig GetShortcutsConfig()
	{
		return currentConfig.Shortcuts;
	}

	/// <summary>
	/// Linear search over the available locales by exact name; returns the first match, or null if
	/// none matches.
	/// </summary>
	private static Locale FindLocale(string localeName)
	{
		for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
		{
			Locale locale = LocalizationSettings.AvailableLocales.Locales[i];
			if (locale.LocaleName == localeName)
			{
				return locale;
			}
		}
		return null;
	}
}
