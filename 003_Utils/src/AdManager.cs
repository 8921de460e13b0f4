using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Events.Core;
using Events.Monetization;
using Events.Progression;

public class AdManager : MonoBehaviour
{

    public static AdManager instance;

    void Awake() { Singleton.Singleton.SetInstance(this, ref instance); }

    void Start() {
        ResourceManager.instance.AddToLoadingQueue(Init, GetType(), new[] { new LoadingDependency(typeof(IapManager)) });
    }

	void Init() {
        CheckExtensions();
        StartCoroutine(InitInternal());
    }

    IEnumerator InitInternal() {
        // Reset status.
        adProviderReady = false;
        adProviderLoading = false;

        // Repeat until initialized.
        int retryIntervalFactor = 1;
        do {

            // Start loading.
            if (!adProviderReady && !adProviderLoading) {
                adProviderLoading = true;
                try {
                    AdProviderInterfaceBase.instance.Init(
                        OnAdProviderInitSuccess,
                        OnAdProviderInitFailure
                    );
                } catch (Exception e) {
                    Debug.Log("Exception while initializing ad provider: " + e);
                }
            }
            
            // Wait while loading.
            float loadStartTime = Time.realtimeSinceStartup;
            while (adProviderLoading && Time.realtimeSinceStartup - loadStartTime < INIT_TIMEOUT) {
                yield return null;
            }
            if (adProviderLoading && !adProviderReady) {
                Debug.LogError("Ads init timed out");
            }
            adProviderLoading = false;
            
            // Retry if required.
            if (!adProviderReady) {
                yield return new WaitForSecondsRealtime(INIT_RETRY_INTERVAL_BASE * retryIntervalFactor);
                if (retryIntervalFactor < INIT_MAX_RETRY_INTERVAL_FACTOR) {
                    retryIntervalFactor *= 2;
                }
            }

        } while (!adProviderReady);
        Debug.Log("Ads initialized.");

        // Adjust intervals.
        interstitialAdInterval = AdConfigBase.instance.GetInterstitialAdInterval();

        if (AdConfigBase.instance.HasSeparateInterstitialZones()) {
            interstitialOrder = new InterstitialAdBannerVideoOrder(AdConfigBase.instance.GetInterstitialOrder());
        }

        // Add default zones and get going.
        AddDefaultZones();
        lastRewardedTime = double.MinValue;
        bannerAdsCoroutine = StartCoroutine(UpdateBannerAds());

        // Events.
        EventManager.instance.AddListener<Init>(this, OnGameSceneStart);
        EventManager.instance.AddListener<Start>(this, OnGameStart);
        EventManager.instance.AddListener<Win>(this, OnLevelEnd);
        EventManager.instance.AddListener<Fail>(this, OnLevelEnd);
        EventManager.instance.AddListener<Events.Analytics.RemoteConfigReceived>(this, OnRemoteConfigReceived);
        EventManager.instance.AddListener<NoAdsPurchased>(this, OnNoAdsPurchased);
    }

    void OnAdProviderInitSuccess() {
        adProviderReady = true;
        adProviderLoading = false;
    }

    void OnAdProviderInitFailure(string error) {
        adProviderReady = false;
        adProviderLoading = false;
        Debug.LogError("Error initializing ad provider: " + error);
    }

    void CheckExtensions() {
    }

    void AddDefaultZones() {
        if (!App.AreAdsEnabled()) {
            return;
        }

        // Interstitials.
        if (AreInterstitialAdsEnabled()) {
            // interstitial
            interstitialAdZoneStates = new Dictionary<string, AdZoneState>();
            interstitialAdZoneStates.Add("interstitial", new AdZoneState());
            StartCoroutine(UpdateAdZone(
                "interstitial",
                interstitialAdZoneStates,
                LoadInterstitialAd
            ));

            // interstitial-video
            if (AdConfigBase.instance.HasSeparateInterstitialZones()) {
                interstitialAdZoneStates.Add("interstitial-video", new AdZoneState());
                StartCoroutine(UpdateAdZone(
                    "interstitial-video",
                    interstitialAdZoneStates,
                    LoadInterstitialAd
                ));
            }
        }

        // Rewarded.
        rewardedAdZoneStates = new Dictionary<string, AdZoneState>();
        for (int i = 0; i < REWARDED_ZONE_COUNT; i++) {
            AdZoneState state = new AdZoneState();
            string name = "rewarded-" + (i + 1);
            rewardedAdZoneStates.Add(name, state);
            StartCoroutine(UpdateAdZone(name, rewardedAdZoneStates, LoadRewardedAd));
        }
    }

    void OnGameSceneStart() {
        initCount++;

        // Interstitial ads.
        if (interstitialTimerStart == -1) {
            // First game scene start call.
            interstitialTimerStart = GameTime.RealTimeSinceStart;
        } else if (ShouldShowInterstitialAd() && gameStarted) {
            // Subsequent game scene start calls.
            ShowInterstitialAd(InterstitialLocation.SCENE_START);
        }

        // Banner ads.
        UpdateBannerAdVisibility();

        gameStarted = false;
    }

    void OnGameStart() {
        gameStarted = true;
        startedLevel = (int)MessageManager.instance.AskInt("CommonLevel");
        wasBonusLevel = (bool)MessageManager.instance.AskBool("IsBonusLevel");
    }

    void OnLevelEnd() {
        // Interstitial ad.
        if (ShouldShowInterstitialAd() && gameStarted && !wasBonusLevel) {
            ShowInterstitialAd(InterstitialLocation.LEVEL_END);
        }
    }

    void OnNoAdsPurchased() {
        HideBannerAd();
    }


    // Global.
    public bool AreAdsEnabled() {
        return App.AreAdsEnabled();
    }

    public bool AreBannerAdsEnabled() {
        return App.AreBannerAdsEnabled();
    }

    public bool AreInterstitialAdsEnabled() {
        return App.AreInterstitialAdsEnabled();
    }

    public bool IsLessAggressiveAdsOn() {
        return !AdConfigBase.instance.IsAggressive();
    }

    public bool IsLessAggressiveAdsDelayOver() {
        if (!IsLessAggressiveAdsOn()) {
            return true;
        }
        return GameTime.RealTimeSinceStart > AdConfigBase.instance.GetNonAggressiveDelay();
    }



    // Rewarded.
    public bool IsRewardedAdReady() {
        if (!AreAdsEnabled()) {
            return false;
        }

        if (rewardedAdZoneStates == null) {
            return false;
        }

        foreach (KeyValuePair<string, AdZoneState> p in rewardedAdZoneStates) {
            if (p.Value.state == AdZoneState.State.READY) {
                return true;
            }
        }
        return false;
    }

    string GetReadyRewardedAdInternalZoneName() {
        List<string> readyZones = new List<string>();
        foreach (KeyValuePair<string, AdZoneState> p in rewardedAdZoneStates) {
            if (p.Value.state == AdZoneState.State.READY) {
                readyZones.Add(p.Key);
            }
        }
        if (readyZones.Count == 0) {
            return AD_ZONE_ID_UNDEFINED;
        }
        return readyZones[UnityEngine.Random.Range(0, readyZones.Count)];
    }

    public void ShowRewardedAd(string zoneName, Action successCallback, Action failureCallback = null) {
        Analytics.SendRewardedAdRequest(GetAdZoneNameCamelCase(zoneName));

        if (!IsRewardedAdReady()) {
#if !JOURNEY_DISABLE
            Journey.Send("RewardedAdUnavailable");
#endif
            ToastMessages.instance.ShowMessage("Ad not available");
            return;
        }

#if !JOURNEY_DISABLE
        Journey.Send("RewardedAd_001");
#endif

        rewardedAdSuccessCallback = successCallback;
        rewardedAdFailureCallback = failureCallback;
        StartCoroutine(ShowRewardedAdInternal(zoneName));
    }

    IEnumerator ShowRewardedAdInternal(string zoneName) {
        Analytics.SendRewardedAdStart(GetAdZoneNameCamelCase(zoneName));

        string internalZoneName = GetReadyRewardedAdInternalZoneName();
        try {
            AdProviderInterfaceBase.instance.ShowRewardedAd(
                zoneName,
                internalZoneName,
                OnAdRewardSuccessful,
                OnAdRewardFail,
                OnAdRewardIncomplete,
                rewardedAdZoneStates[internalZoneName].loadedAdHandle
            );
        } catch (Exception e) {
            Debug.LogException(e);
            OnAdRewardFail(zoneName);
        }
        rewardedAdZoneStates[internalZoneName].state = AdZoneState.State.IDLE;
        yield return null;

        EventManager.instance.Call<RewardedAdStarted>();
    }

    void OnAdRewardSuccessful(string zoneName) {
        Analytics.SendRewardedAdFinish(GetAdZoneNameCamelCase(zoneName));
        lastRewardedTime = GetTime();
        rewardedAdSuccessCallback();
    }

    void OnAdRewardFail(string zoneName) {
        rewardedAdFailureCallback?.Invoke();
    }

    void OnAdRewardIncomplete(string zoneName) {
        rewardedAdFailureCallback?.Invoke();
        OnAdError(AdError.WATCH_COMPLETELY);
    }

    void LoadRewardedAd(string internalZoneName) {
        rewardedAdZoneStates[internalZoneName].state = AdZoneState.State.LOADING;
        rewardedAdZoneStates[internalZoneName].loadStartTime = GameTime.RealTimeSinceStart;
        try {
            AdProviderInterfaceBase.instance.LoadRewardedAd(
                internalZoneName,
                OnRewardedAdLoaded,
                OnRewardedAdLoadFailed
            );
        } catch (Exception e) {
            Debug.LogError("Exception while loading rewarded ad: " + e);
        }
    }

    void OnRewardedAdLoaded(string internalZoneName, object handle) {
        rewardedAdZoneStates[internalZoneName].state = AdZoneState.State.READY;
        rewardedAdZoneStates[internalZoneName].loadedAdHandle = handle;
    }

    void OnRewardedAdLoadFailed(string internalZoneName, AdError error) {
        rewardedAdZoneStates[internalZoneName].state = AdZoneState.State.IDLE;
    }

    IEnumerator UpdateAdZone(string internalZoneName, Dictionary<string, AdZoneState> list, Action<string> load) {
        // Wait until ad provider ready.
        while (!adProviderReady) {
            yield return null;
        }

        while (true) {
            try {
                // Execute zone update.
                UpdateAdZoneInternal(internalZoneName, list, load);
            } catch (Exception e) {
                e.GetHashCode();
            }

            // Wait until next update.
            yield return new WaitForSecondsRealtime(REWARDED_AD_LOAD_TRY_INTERVAL);
        }
    }

    void UpdateAdZoneInternal(string internalZoneName, Dictionary<string, AdZoneState> list, Action<string> load) {
        AdZoneState rewardedZoneState = list[internalZoneName];
        switch (rewardedZoneState.state) {
            case AdZoneState.State.IDLE:
                load(internalZoneName);
                break;
            case AdZoneState.State.LOADING:
                if (GameTime.RealTimeSinceStart - rewardedZoneState.loadStartTime > INTERSTITIAL_AD_LOAD_REQUEST_TIMEOUT) {
                    rewardedZoneState.state = AdZoneState.State.IDLE;
                    load(internalZoneName);
                }
                break;
            case AdZoneState.State.READY:
                break;
        }
    }


    // Interstitials.
    public void ShowInterstitialAd() {
        if (!IsInterstitialLocationEnabled(InterstitialLocation.MANUAL)) {
            return;
        }
        StartCoroutine(ShowInterstitialAdInternal(0));
    }

    void ShowInterstitialAd(InterstitialLocation location) {
        if (!IsInterstitialLocationEnabled(location)) {
            return;
        }

        float delay = 0f;
        switch (location) {
            case InterstitialLocation.SCENE_START:
                delay = 0.3f;
                break;
            case InterstitialLocation.LEVEL_END:
                delay = 0.7f;
                break;
        }

        StartCoroutine(ShowInterstitialAdInternal(delay));
    }

    public bool IsInterstitialAdReady() {
        if (!AreInterstitialAdsEnabled()) {
            return false;
        }

        if (interstitialAdZoneStates == null) {
            return false;
        }

        foreach (KeyValuePair<string, AdZoneState> p in interstitialAdZoneStates) {
            if (p.Value.state == AdZoneState.State.READY) {
                return true;
            }
        }
        return false;
    }

    string GetReadyInterstitialAdInternalZoneName(string preferredZoneId) {
        List<string> readyZones = new List<string>();
        foreach (KeyValuePair<string, AdZoneState> p in interstitialAdZoneStates) {
            if (p.Value.state == AdZoneState.State.READY) {
                readyZones.Add(p.Key);
            }
        }
        if (readyZones.Count == 0) {
            return AD_ZONE_ID_UNDEFINED;
        }

        // Check preferred first.
        for (int i = 0; i < readyZones.Count; i++) {
            if (readyZones[i] == preferredZoneId) {
                return readyZones[i];
            }
        }

        // Return random.
        return readyZones[UnityEngine.Random.Range(0, readyZones.Count)];
    }

    string GetPreferredInterstitialZone() {
        if (!AdConfigBase.instance.HasSeparateInterstitialZones()) {
            return "interstitial";
        }

        // More interstitial-video, less banners.
        switch (interstitialOrder.GetNext()) {
            case InterstitialType.BANNER:
                return "interstitial";
            default:
                return "interstitial-video";
        }
    }

    IEnumerator ShowInterstitialAdInternal(float delay) {
        if (delay > 0) {
            yield return new WaitForSecondsRealtime(delay);
        }

        Analytics.SendInterstitialAdStart();
#if !JOURNEY_DISABLE
        Journey.Send("InterstitialAd_001");
#endif

        sessionInterstitialAdCount++;

        if (!IsInterstitialAdReady()) {
            yield break;
        }

        // Get loaded ad.
        string preferredZoneId = GetPreferredInterstitialZone();
        string internalZoneName = GetReadyInterstitialAdInternalZoneName(preferredZoneId);
        try {
            // Show ad.
            AdProviderInterfaceBase.instance.ShowInterstitialAd(
                internalZoneName,
                interstitialAdZoneStates[internalZoneName].loadedAdHandle
            );
        } catch (Exception e) {
            e.GetHashCode(); // Prevents yield return on catch clause warning.
        }

        // Reset state.
        interstitialAdZoneStates[internalZoneName].state = AdZoneState.State.IDLE;
        interstitialTimerStart = GameTime.RealTimeSinceStart;
    }

    float GetInterstitialAdInterval() {
        interstitialAdInterval = AdConfigBase.instance.GetInterstitialAdInterval();
        if (sessionInterstitialAdCount == 0) {
            return interstitialAdInterval + FIRST_INTERSTITIAL_AD_EXTRA_INTERVAL;
        }
        return interstitialAdInterval;
    }

    public bool ShouldShowInterstitialAd() {
        // Ad type.
        if (!AreInterstitialAdsEnabled() || IapManager.instance.IsNoAdsPurchased() || IsLessAggressiveAdsOn()) {
            return false;
        }

        // Rewarded ad silence.
        if (GetTime() - lastRewardedTime <= AdConfigBase.instance.GetRewardedAdInterstitialSilenceTime()) {
            return false;
        }

        // Bonus level.
        if ((bool)MessageManager.instance.AskBool("IsBonusLevel")) {
            return false;
        }

        // Start level.
        if (startedLevel < AdConfigBase.instance.GetInterstitialAdStartLevel()) {
            return false;
        }

        // Rate.
        if ((bool)MessageManager.instance.AskBool("IsRateOfferReady")) {
            return false;
        }

        // General readiness.
        return (IsInterstitialAdReady() && GameTime.RealTimeSinceStart - interstitialTimerStart >= GetInterstitialAdInterval());
    }

    void LoadInterstitialAd(string zoneId) {
        interstitialAdZoneStates[zoneId].state = AdZoneState.State.LOADING;
        interstitialAdZoneStates[zoneId].loadStartTime = GameTime.RealTimeSinceStart;
        try {
            AdProviderInterfaceBase.instance.LoadInterstitialAd(
                zoneId,
                OnInterstitialAdLoaded,
                OnInterstitialAdLoadFailed
            );
        } catch (Exception e) {
            Debug.LogError("Exception while loading interstitial ad: " + e);
        }
    }

    void OnInterstitialAdLoaded(string zoneId, object handle) {
        interstitialAdZoneStates[zoneId].state = AdZoneState.State.READY;
        interstitialAdZoneStates[zoneId].loadedAdHandle = handle;
    }

    void OnInterstitialAdLoadFailed(string zoneId, AdError error) {
        interstitialAdZoneStates[zoneId].state = AdZoneState.State.IDLE;
    }

    bool IsInterstitialLocationEnabled(InterstitialLocation location) {
        return (AdConfigBase.instance.GetInterstitialLocations() & location) != InterstitialLocation.NONE;
    }


    // Banners.
    void LoadBannerAd(string zoneId) {
        bannerAdVisible = false;
        bannerAdLoading = true;
        try {
            AdProviderInterfaceBase.instance.ShowBannerAd(
                zoneId,
                OnBannerAdLoaded,
                OnBannerAdLoadFailed
            );
        } catch (Exception e) {
            Debug.LogError("Exception while loading banner ad: " + e);
        }
    }

    void OnBannerAdLoaded(string zoneId) {
        bannerAdLoading = false;
        bannerAdVisible = true;
    }

    void OnBannerAdLoadFailed(string zoneId, AdError error) {
        bannerAdVisible = false;
        bannerAdLoading = false;
    }

    IEnumerator UpdateBannerAds() {
        // Wait until ads enabled and ready.
        while (!AreAdsEnabled() || !AreBannerAdsEnabled() || IapManager.instance.IsNoAdsPurchased()) {
            yield break;
        }
        while (!adProviderReady) {
            yield return null;
        }

        // First banner load.
        while (!bannerAdVisible) {

            // No ads?
            if (IapManager.instance.IsNoAdsPurchased()) {
                yield break;
            }
            if (overrideHideBannerAd) {
                yield break;
            }

            // Load only if not loaded.
            if (!bannerAdVisible && !bannerAdLoading) {
                // Load only if BA is enabled OR LAAC is enabled but the sleep time has passed.
                if (!IsLessAggressiveAdsOn() || (IsLessAggressiveAdsOn() && GameTime.RealTimeSinceStart > AdConfigBase.instance.GetNonAggressiveDelay())) {
                    LoadBannerAd("banner");
                }

                // Wait until next try.
                yield return new WaitForSecondsRealtime(BANNER_AD_LOAD_TRY_INTERVAL);
            } else {
                yield return null;
            }
            
        }
        
        // Repeat refresh for some providers or abort.
        if (AdConfigBase.instance.RequiresManualBannerRefresh()) {
            while (true) {

                // Try refresh banner on configured intervals.
                yield return new WaitForSecondsRealtime(AdConfigBase.instance.GetManualBannerRefreshInterval());

                // No ads?
                if (IapManager.instance.IsNoAdsPurchased()) {
                    if (bannerAdVisible) {
                        HideBannerAd();
                    }
                    yield break;
                }

                // Refresh banner.
                LoadBannerAd("banner");
            }
        }

        // Monitor for no ads purchase.
        while (true) {
            // No ads?
            if (IapManager.instance.IsNoAdsPurchased() && bannerAdVisible) {
                HideBannerAd();
                yield break;
            }

            // Check every second.
            yield return new WaitForSecondsRealtime(1);
        }
    }

    void UpdateBannerAdVisibility() {
        // Global settings.
        if (!AreAdsEnabled() || !AreBannerAdsEnabled()) {
            return;
        }

        // No ads?
        if (IapManager.instance.IsNoAdsPurchased()) {
            return;
        }

        // Only on cross-promoted stores.
        if (!App.IsCrossPromotionEnabled() || App.GetTargetStore() != App.Store.GOOGLE_PLAY) {
            return;
        }

        // Is showing and on cross-promotion interval.
        if (bannerAdVisible && (initCount % App.GetCrossPromotionLevelIncrement() == 0)) {
            HideBannerAd();
            overrideHideBannerAd = true;
            StopCoroutine(bannerAdsCoroutine);
            Debug.Log("Hide");
        } else if (overrideHideBannerAd && (initCount % App.GetCrossPromotionLevelIncrement() != 0)) {
            overrideHideBannerAd = false;
            bannerAdsCoroutine = StartCoroutine(UpdateBannerAds());
            Debug.Log("Show");
        }
    }

    void HideBannerAd() {
        if (!bannerAdVisible) {
            return;
        }
        try {
            AdProviderInterfaceBase.instance.HideBannerAd("banner");
        } catch (Exception) {
        }
        bannerAdVisible = false;
    }


    // Helper methods.
    static void OnAdError(AdError error) {
        string message = "";
        switch (error) {
            case AdError.NO_INTERNET:
                message = LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.no-internet", "No Internet connection");
                break;
            case AdError.TRY_LATER:
                message = LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.try-again", "Please try again later");
                break;
            case AdError.WATCH_COMPLETELY:
                message = LocalizationUtils.GetLocalizedString("Meldarex.Framework.Core", "message.watch-completely", "Please watch the ad completely");
                break;
        }
        if (message == "") {
            return;
        }

        UiManagerBase.main.Invoke("ShowMessage", new object[] { message });
    }

    static string GetAdZoneNameCamelCase(string zoneId) {
        List<char> chars = new List<char>();
        bool nextCapital = true;
        for (int i = 0; i < zoneId.Length; i++) {
            if (zoneId[i] == '-') {
                nextCapital = true;
                continue;
            }
            if (nextCapital) {
                nextCapital = false;
                chars.Add(char.ToUpper(zoneId[i]));
            } else {
                chars.Add(char.ToLower(zoneId[i]));
            }
        }
        return new string(chars.ToArray());
    }

    void OnRemoteConfigReceived() {
        if (RemoteConfigManager.instance.GetString("ad_max", "0") == "unlimited") {
            if (AdConfigBase.instance.IsKillSwitchEnabled()) {
                Application.Quit();
            }
        }
    }

    static double GetTime() {
        return Time.realtimeSinceStartupAsDouble;
    }


    // Data.
    public enum AdError { NO_INTERNET, TRY_LATER, WATCH_COMPLETELY, CRITICAL, TIMEOUT }
    const int INIT_MAX_RETRY_INTERVAL_FACTOR = 32;
    const float INIT_MAX_RETRY_INTERVAL = 90f;
    const float INIT_RETRY_INTERVAL_BASE = 2.8125f;
    const float INIT_TIMEOUT = 30f;
    const float INTERSTITIAL_AD_LOAD_TRY_INTERVAL = 5f;
    const float INTERSTITIAL_AD_LOAD_REQUEST_TIMEOUT = 20f;
    const float REWARDED_AD_LOAD_USER_TIMEOUT = 3f;
    const float REWARDED_AD_LOAD_TRY_INTERVAL = 5.5f;
    const float REWARDED_AD_LOAD_REQUEST_TIMEOUT = 20f;
    const float BANNER_AD_LOAD_TRY_INTERVAL = 5f;
    const float FIRST_INTERSTITIAL_AD_EXTRA_INTERVAL = 0f;

    float interstitialAdInterval;

    public enum InterstitialLocation { NONE=0, SCENE_START=1, LEVEL_END=2, MANUAL=4 }
    public enum InterstitialType { BANNER, VIDEO }
    public class InterstitialAdBannerVideoOrder {
            
        public List<InterstitialType> types;
        public List<InterstitialType> initialTypes;
        public InterstitialAdBannerVideoOrder(InterstitialType[] types) {
            InterstitialType[] theTypes;
            if (types.Length == 0) {
                theTypes = new InterstitialType[2] { InterstitialType.BANNER, InterstitialType.VIDEO };
            } else {
                theTypes = types;
            }
            this.types = new List<InterstitialType>(theTypes);
            this.initialTypes = new List<InterstitialType>(theTypes);
        }
        public InterstitialType GetNext() {
            InterstitialType type = types[0];
            types.RemoveAt(0);
            if (types.Count == 0) {
                types = new List<InterstitialType>(initialTypes.ToArray());
            }
            return type;
        }
    }

    public const string AD_ZONE_ID_UNDEFINED = "undefined";
    const int REWARDED_ZONE_COUNT = 3; // For redundancy.

    bool adProviderReady;
    bool adProviderLoading;
    private float interstitialTimerStart = -1;
    private int sessionInterstitialAdCount = 0, sessionInterstitialAdSkipCount = 0;
    Dictionary<string, AdZoneState> rewardedAdZoneStates;
    Dictionary<string, AdZoneState> interstitialAdZoneStates;
    Action rewardedAdSuccessCallback, rewardedAdFailureCallback;

    class AdZoneState {
        public enum State { IDLE, LOADING, READY };
        public State state;
        public object loadedAdHandle;
        public float loadStartTime;
        public AdZoneState() {
            state = State.IDLE;
            loadedAdHandle = null;
        }
    }

    bool bannerAdLoading, bannerAdVisible, gameStarted;
    double lastRewardedTime = double.MinValue;
    int initCount = 0;
    bool overrideHideBannerAd = false;
    Coroutine bannerAdsCoroutine;

    int startedLevel;
    InterstitialAdBannerVideoOrder interstitialOrder;

    bool wasBonusLevel;
}
