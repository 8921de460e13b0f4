/*
 * Connects the game's ad manager to the Adivery SDK, mapping internal zone names such as
 * "rewarded-1" to Adivery zone IDs through GetZoneId. Init must run first: it builds the per-zone
 * request flags and registers the SDK listener whose close and error events drive the stored
 * callbacks. Load calls issue one SDK prepare per zone, then start a coroutine that polls
 * Adivery.IsLoaded every frame until it succeeds or AD_LOAD_TIMEOUT real-time seconds pass. Show
 * calls keep their callbacks and the shown zone in fields that OnRewardedAdClosed and
 * OnAdiveryError read later, so one rewarded ad and one banner are tracked at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AdiveryUnity;

public class AdProviderInterface : AdProviderInterfaceBase {
    /// <summary>
    /// Seconds of real time, measured with GetTime, that a load poll waits before reporting
    /// TIMEOUT.
    /// </summary>
    private const float AD_LOAD_TIMEOUT = 10;

    /// <summary>
    /// Keyed by internal zone name; true once that zone's prepare or banner load has been issued.
    /// Indexing a name not added in Init throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, bool> zoneLoadRequested;
    private Action<string> rewardedSuccessCallback;
    private Action<string> rewardedAdFailureCallback;
    private Action<string> rewardedAdIncompleteCallback;
    /// <summary>
    /// Internal name of the rewarded ad on screen; null while an interstitial is shown, which makes
    /// OnRewardedAdClosed do nothing.
    /// </summary>
    private string shownRewardedZone;

    private BannerAd bannerAd;
    private string bannerZone;
    private Action<string> bannerSuccessCallback;
    private Action<string, AdManager.AdError> bannerFailureCallback;

    private const string ADIVERY_APP_ID = "YOUR_ADIVERY_APP_ID";

    private const string ADIVERY_AD_ZONE_ID_INTERSTITIAL       = "YOUR_INTERSTITIAL_ZONE_ID";
    private const string ADIVERY_AD_ZONE_ID_INTERSTITIAL_VIDEO = "YOUR_INTERSTITIAL_VIDEO_ZONE_ID";
    private const string ADIVERY_AD_ZONE_ID_BOTTOM_BANNER      = "YOUR_BOTTOM_BANNER_ZONE_ID";
    private const string ADIVERY_AD_ZONE_ID_REWARDED_1         = "YOUR_REWARDED_1_ZONE_ID";
    private const string ADIVERY_AD_ZONE_ID_REWARDED_2         = "YOUR_REWARDED_2_ZONE_ID";
    private const string ADIVERY_AD_ZONE_ID_REWARDED_3         = "YOUR_REWARDED_3_ZONE_ID";

    public override void Init(Action successCallback, Action<string> failCallback) {
        // The flags are rebuilt here, so calling Init again lets every zone be prepared again.
        zoneLoadRequested = new Dictionary<string, bool>() {
            { "interstitial", false },
            { "interstitial-video", false },
            { "banner", false },
            { "rewarded-1", false },
            { "rewarded-2", false },
            { "rewarded-3", false }
        };

        if (Adivery.IsAdiverySupported()) {
            Adivery.Configure(ADIVERY_APP_ID);

            AdiveryListener listener = new AdiveryListener();
            listener.OnError += OnAdiveryError;
            listener.OnRewardedAdLoaded += OnRewardedAdLoaded;
            listener.OnRewardedAdClosed += OnRewardedAdClosed;
            listener.OnInterstitialAdLoaded += OnInterstitialAdLoaded;

            Adivery.AddListener(listener);

            successCallback.Invoke();
        } else {
            // The listener is not added on this path, so no SDK close or error event reaches this
            // class; the reason string is empty.
            failCallback.Invoke("");
        }
    }

    public override void LoadRewardedAd(string zone, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback) {
        // Prepare is issued once per zone; later calls skip it and only start another poll.
        if (zoneLoadRequested[zone] == false) {
            Adivery.PrepareRewardedAd(GetZoneId(zone));
            zoneLoadRequested[zone] = true;
        }
        StartCoroutine(CheckRewardedAdLoad(zone, successCallback, failureCallback));
    }

    private void OnRewardedAdLoaded(object caller, string placementId) {}

    private void OnRewardedAdClosed(object caller, AdiveryReward reward) {
        if (shownRewardedZone == null) {
            return;
        }
        // The reward flag picks between the reward and incomplete callbacks, both stored by
        // ShowRewardedAd.
        if (reward.IsRewarded) {
            rewardedSuccessCallback(shownRewardedZone);
        } else {
            rewardedAdIncompleteCallback(shownRewardedZone);
        }
    }

    /// <summary>
    /// The yield comes before the check, so the first IsLoaded test runs on the next frame.
    /// Example: started at 100.0 s, polling continues while elapsed time is under 10, and if
    /// nothing loaded by about 110.0 s the failure callback gets TIMEOUT. Success passes null as
    /// the data object.
    /// </summary>
    private IEnumerator CheckRewardedAdLoad(string zone, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback) {
        double startTime = GetTime();
        do {
            yield return 0;
            if (Adivery.IsLoaded(GetZoneId(zone))) {
                successCallback(zone, null);
                yield break;
            }
        } while (GetTime() - startTime < AD_LOAD_TIMEOUT);
        failureCallback(zone, AdManager.AdError.TIMEOUT);
    }

    public override void ShowRewardedAd(string zone, string internalZoneName, Action<string> rewardCallback, Action<string> failureCallback, Action<string> incompleteCallback, object data) {
        // The SDK ID comes from internalZoneName, not from zone.
        string zoneId = GetZoneId(internalZoneName);
        if (Adivery.IsLoaded(zoneId)) {
            // Callbacks and zone are stored before Show so the close event, raised later through
            // the listener, finds them.
            rewardedSuccessCallback = rewardCallback;
            rewardedAdFailureCallback = failureCallback;
            rewardedAdIncompleteCallback = incompleteCallback;
            shownRewardedZone = internalZoneName;
            Adivery.Show(zoneId);
        } else {
            rewardedSuccessCallback = null;
            rewardedAdFailureCallback = null;
            rewardedAdIncompleteCallback = null;
            // Null, as after an interstitial, so a later close event calls no cleared callback.
            shownRewardedZone = null;
            Debug.LogError("Rewarded ad not ready to show"); failureCallback(internalZoneName);
        }
    }

    public override void LoadInterstitialAd(string zone, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback) {
        if (zoneLoadRequested[zone] == false) {
            // The video interstitial zone is prepared through the rewarded-ad call; any other name
            // issues no prepare but is still flagged.
            if (zone == "interstitial") {
                Adivery.PrepareInterstitialAd(GetZoneId(zone));
            } else if (zone == "interstitial-video") {
                Adivery.PrepareRewardedAd(GetZoneId(zone));
            }
            zoneLoadRequested[zone] = true;
        }
        StartCoroutine(CheckInterstitialAdLoad(zone, successCallback, failureCallback));
    }

    private void OnInterstitialAdLoaded(object caller, string zoneId) {}

    private IEnumerator CheckInterstitialAdLoad(string zone, Action<string, object> successCallback, Action<string, AdManager.AdError> failureCallback) {
        double startTime = GetTime();
        do {
            yield return 0;
            if (Adivery.IsLoaded(GetZoneId(zone))) {
                successCallback(zone, null);
                yield break;
            }
        } while (GetTime() - startTime < AD_LOAD_TIMEOUT);
        failureCallback(zone, AdManager.AdError.TIMEOUT);
    }

    public override void ShowInterstitialAd(string zone, object data) {
        string zoneId = GetZoneId(zone);
        if (Adivery.IsLoaded(zoneId)) {
            // Clearing the rewarded zone makes this interstitial's close event skip the rewarded
            // callbacks.
            shownRewardedZone = null;
            Adivery.Show(zoneId);
        } else {
            // No callback runs here; the miss is only logged.
            Debug.LogError("Intersitital ad not ready to show");
        }
    }

    public override void ShowBannerAd(string zone, Action<string> successCallback, Action<string, AdManager.AdError> failureCallback) {
        // Any previous banner is hidden and destroyed first, so at most one BannerAd exists.
        if (bannerAd != null) {
            bannerAd.Hide();
            bannerAd.Destroy();
            bannerAd = null;
        }
        bannerZone = zone;
        bannerSuccessCallback = successCallback;
        bannerFailureCallback = failureCallback;
        // bannerAd was nulled just above, so this branch runs on every call and a fresh banner is
        // loaded each time.
        if (zoneLoadRequested[zone] == false || bannerAd == null) {
            bannerAd = new BannerAd(GetZoneId(zone), 0, 1);
            bannerAd.OnAdLoaded += OnBannerAdLoaded;
            bannerAd.LoadAd();
            zoneLoadRequested[zone] = true;
        }
    }

    private void OnBannerAdLoaded(object caller, EventArgs args) {
        // Shows the current banner and reports the zone stored by the last ShowBannerAd call.
        if (bannerAd != null) {
            bannerAd.Show();
            bannerSuccessCallback(bannerZone);
        }
    }

    /// <summary>
    /// The zone argument is ignored; the banner is hidden but kept, and the next ShowBannerAd
    /// destroys it.
    /// </summary>
    public override void HideBannerAd(string zone) {
        if (bannerAd != null) {
            bannerAd.Hide();
        }
    }

    public override string GetZoneId(string zone) {
        switch (zone) {
            case "interstitial": {
                return ADIVERY_AD_ZONE_ID_INTERSTITIAL;
            }
            case "interstitial-video": {
                return ADIVERY_AD_ZONE_ID_INTERSTITIAL_VIDEO;
            }
            case "banner": {
                return ADIVERY_AD_ZONE_ID_BOTTOM_BANNER;
            }
            case "rewarded-1": {
                return ADIVERY_AD_ZONE_ID_REWARDED_1;
            }
            case "rewarded-2": {
                return ADIVERY_AD_ZONE_ID_REWARDED_2;
            }
            case "rewarded-3": {
                return ADIVERY_AD_ZONE_ID_REWARDED_3;
            }
            // Unknown names map to the literal "undefined", which is then passed on to the SDK.
            default:
                return "undefined";
        }
    }

    private void OnAdiveryError(object caller, AdiveryError error) {
        Debug.LogError("Adivery placement: " + error.PlacementId + " Error: " + error.Reason);
        // Only errors for the bottom-banner placement reach a callback; rewarded and interstitial
        // errors are logged, and their pollers end with TIMEOUT if the ad never loads.
        if (bannerFailureCallback != null && error.PlacementId == ADIVERY_AD_ZONE_ID_BOTTOM_BANNER) {
            bannerFailureCallback(bannerZone, AdManager.AdError.TRY_LATER);
        }
    }

    /// <summary>
    /// Example: a rewarded zone is worth 34 IRT, and 34 / 55000 ≈ 0.000618 USD.
    /// </summary>
    private static decimal GetImpressionRevenueUsd(string zone) {
        return IrtToUsd(GetImpressionRevenueIrt(zone));
    }

    private static decimal GetImpressionRevenueIrt(string zone) {
        switch (zone) {
            case "rewarded-1":
            case "rewarded-2":
            case "rewarded-3":
                return 34;
            case "interstitial":
                return 14;
            case "interstitial-video":
                return 22;
            case "banner":
                return 2.56m;
            default:
                // Unknown zones still yield 1 IRT after logging.
                Debug.LogError("Impression price not found for zone \"" + zone + "\"");
                return 1;
        }
    }

    private static decimal IrtToUsd(decimal irt) {
        // Fixed rate of 55000 IRT per USD, in decimal arithmetic.
        return irt / 55000;
    }

    /// <summary>
    /// Real time since startup, unaffected by Time.timeScale, so the load timeout keeps running
    /// while the game is paused.
    /// </summary>
    private static double GetTime() {
        return Time.realtimeSinceStartupAsDouble;
    }
}
