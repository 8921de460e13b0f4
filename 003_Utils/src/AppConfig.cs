/*
 * Holds the project-wide app settings as a ScriptableObject asset edited in the Inspector, and
 * exposes each serialized field through a read-only property that App reads after copying the
 * asset reference in its Awake. The field initializers are the defaults a new asset starts with,
 * and values saved in an existing asset replace them. RequireInternetConnection applies a rule on
 * top of its field.
 */
#nullable disable
using UnityEngine;
using System.Collections.Generic;

public class AppConfig : ScriptableObject
{
	/// <summary>
	/// With no initializer this defaults to the first enum member, UNDEFINED, which also switches
	/// off the internet requirement.
	/// </summary>
	[SerializeField]
	private App.Store targetStore;

	[SerializeField] private string iOSAppId;

	/// <summary>
	/// Master switch: App only reports banner or interstitial ads as enabled when this is also
	/// true.
	/// </summary>
	[SerializeField] private bool ads = true;

	[SerializeField] private bool bannerAds = true;

	[SerializeField] private bool interstitialAds = true;

	[SerializeField] private bool crossPromotion = true;

	[SerializeField] private int crossPromotionLevelIncrement = 2;

	[SerializeField] private bool iap = true;

	/// <summary>
	/// Off by default; App only reports the shop as enabled when iap is also true.
	/// </summary>
	[SerializeField]
	private bool shop;

	[SerializeField] private bool requireInternetConnection;

	[SerializeField] private bool overrideRemoteConfigProvider;

	[SerializeField] private Color transitionColor;

	/// <summary>
	/// The three-argument Color constructor sets alpha to 1, so the default is fully opaque.
	/// </summary>
	[SerializeField] private Color signatureColor = new Color(0.08f, 0.4f, 1f);

	[SerializeField] private AnimationCurve elasticEase;

	[SerializeField] private string instagramId = "example_studio";

	[SerializeField] private ShaderVariantCollection[] additionalShaderVariantCollections;

	[SerializeField] private bool disableDomainReloading = true;

	[SerializeField] private DJoystick.Config joystickConfig;

	[SerializeField] private bool recordMode = false;

	[SerializeField] private bool debugDraw = true;

	[SerializeField] private bool cursor;

	/// <summary>
	/// The default list holds a single entry built from "en"; App matches entries against the
	/// available locales by LocaleName.
	/// </summary>
	[SerializeField] private List<AppConfigLocale> enabledLocales = new List<AppConfigLocale> { new AppConfigLocale("en") };

	[SerializeField] private bool dynamicResolutionEnabled = true;

	[SerializeField] private float dynamicResolutionMinAcceptableInGameDpi = 260f;

	[SerializeField] private float dynamicResolutionMinAcceptableUiDpi = 260f;

	/// <summary>
	/// Stored as a whole percentage; App hands it out widened to float, so 70 becomes 70f.
	/// </summary>
	[SerializeField] private int dynamicResolutionTargetFrameTimeBudgetPercent = 70;

	[SerializeField] private float dynamicResolutionMaxDpi = 400f;

	[SerializeField]
	private bool highFrameRateSupport = true;

	[SerializeField] private bool preventDeviceSleeping = true;

	/// <summary>
	/// ShortcutsConfig is a class, so every caller of Shortcuts gets this same instance and shares
	/// any change made to it.
	/// </summary>
	[SerializeField] private ShortcutsConfig shortcutsConfig = new ShortcutsConfig();

	public App.Store TargetStore
	{
		get
		{
			return targetStore;
		}
	}

	public string IOSAppId
	{
		get
		{
			return iOSAppId;
		}
	}

	public bool Ads
	{
		get
		{
			return ads;
		}
	}

	public bool BannerAds
	{
		get
		{
			return bannerAds;
		}
	}

	public bool InterstitialAds
	{
		get
		{
			return interstitialAds;
		}
	}

	public bool CrossPromotion
	{
		get
		{
			return crossPromotion;
		}
	}

	public int CrossPromotionLevelIncrement
	{
		get
		{
			return crossPromotionLevelIncrement;
		}
	}

	public bool Iap
	{
		get
		{
			return iap;
		}
	}

	public bool Shop
	{
		get
		{
			return shop;
		}
	}

	public bool RequireInternetConnection
	{
		get
		{
			// Without a target store the Inspector flag is ignored and no internet connection is
			// required.
			if (targetStore == App.Store.UNDEFINED)
			{
				return false;
			}
			return requireInternetConnection;
		}
	}

	public bool OverrideRemoteConfigProvider
	{
		get
		{
			return overrideRemoteConfigProvider;
		}
	}

	public Color TransitionColor
	{
		get
		{
			return transitionColor;
		}
	}

	public Color SignatureColor
	{
		get
		{
			return signatureColor;
		}
	}

	public AnimationCurve UiElasticEase
	{
		get
		{
			return elasticEase;
		}
	}

	public string InstagramId
	{
		get
		{
			return instagramId;
		}
	}

	public ShaderVariantCollection[] AdditionalShaderVariantCollections
	{
		get
		{
			return additionalShaderVariantCollections;
		}
	}

	public bool DisableDomainReloading
	{
		get
		{
			return disableDomainReloading;
		}
	}

	public DJoystick.Config JoystickConfig
	{
		get
		{
			return joystickConfig;
		}
	}

	public bool RecordMode
	{
		get
		{
			return false;
		}
	}

	public bool DebugDraw
	{
		get
		{
			return debugDraw;
		}
	}

	public bool Cursor
	{
		get
		{
			return cursor;
		}
	}

	/// <summary>
	/// Returns the live list rather than a copy, so a caller's changes alter the config in memory.
	/// </summary>
	public List<AppConfigLocale> EnabledLocales
	{
		get
		{
			return enabledLocales;
		}
	}

	public bool DynamicResolutionEnabled
	{
		get
		{
			return dynamicResolutionEnabled;
		}
	}

	public float DynamicResolutionMinAcceptableInGameDpi
	{
		get
		{
			return dynamicResolutionMinAcceptableInGameDpi;
		}
	}

	public float DynamicResolutionMinAcceptableUiDpi
	{
		get
		{
			return dynamicResolutionMinAcceptableUiDpi;
		}
	}

	public int DynamicResolutionTargetFrameTimeBudgetPercent
	{
		get
		{
			return dynamicResolutionTargetFrameTimeBudgetPercent;
		}
	}

	public float DynamicResolutionMaxDpi
	{
		get
		{
			return dynamicResolutionMaxDpi;
		}
	}

	public bool HighFrameRateSupport
	{
		get
		{
			return highFrameRateSupport;
		}
	}

	public bool PreventDeviceSleeping
	{
		get
		{
			return preventDeviceSleeping;
		}
	}

	public ShortcutsConfig Shortcuts
	{
		get
		{
			return shortcutsConfig;
		}
	}

	/// <summary>
	/// Serializable so Unity shows and saves these flags inline in the AppConfig asset; each flag
	/// defaults to true.
	/// </summary>
	[System.Serializable]
	public class ShortcutsConfig
	{
		public bool reset = true;
		public bool toggleUi = true;
		public bool time = true;
		public bool currency = true;
		public bool levels = true;
		public bool screenshot = true;
		public bool inputRecording = true;
		public bool recordingCursor = true;
		public bool grayscale = true;
	}
}
