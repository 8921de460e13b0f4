// Stand-in for the Adivery ads SDK: a prepared zone loads after a short time, a shown ad closes as rewarded; tests can make a zone fail or close unrewarded, or the phone unsupported.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdiveryUnity {
    /// <summary>The SDK's callbacks; the sender passed is the listener itself.</summary>
    public class AdiveryListener {
        public event EventHandler<AdiveryError> OnError;
        public event EventHandler<string> OnRewardedAdLoaded;
        public event EventHandler<AdiveryReward> OnRewardedAdClosed;
        public event EventHandler<string> OnInterstitialAdLoaded;

        internal void RaiseError(AdiveryError error) => OnError?.Invoke(this, error);
        internal void RaiseRewardedAdLoaded(string placementId) => OnRewardedAdLoaded?.Invoke(this, placementId);
        internal void RaiseRewardedAdClosed(AdiveryReward reward) => OnRewardedAdClosed?.Invoke(this, reward);
        internal void RaiseInterstitialAdLoaded(string placementId) => OnInterstitialAdLoaded?.Invoke(this, placementId);
    }

    public static class Adivery {
        enum ZoneState { Loading, Loaded, Showing, Failed }

        class Zone {
            public string placementId;
            public bool rewarded;
            public ZoneState state;
            public double readyAt;
        }

        /// <summary>Seconds of real time a zone (or banner) takes to load, and a shown ad stays on screen.</summary>
        public static float loadDelay = 1f;
        public static float showDuration = 0.5f;

        static readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
        static readonly List<AdiveryListener> listeners = new List<AdiveryListener>();
        static readonly HashSet<string> failingZones = new HashSet<string>();
        static readonly HashSet<string> unrewardedZones = new HashSet<string>();
        internal static readonly List<BannerAd> banners = new List<BannerAd>();
        static AdiveryRunner runner;
        static bool runnerCreated;

        public static string appId { get; private set; }

        /// <summary>Every placement id shown, in order.</summary>
        public static readonly List<string> shownAds = new List<string>();

        static bool supported = true;

        public static bool IsAdiverySupported() {
            EnsureRunner();
            return supported;
        }

        public static void Configure(string appId) {
            EnsureRunner();
            Adivery.appId = appId;
        }

        public static void AddListener(AdiveryListener listener) {
            EnsureRunner();
            if (listener != null && !listeners.Contains(listener)) listeners.Add(listener);
        }

        public static void PrepareRewardedAd(string placementId) => Prepare(placementId, true);

        public static void PrepareInterstitialAd(string placementId) => Prepare(placementId, false);

        public static bool IsLoaded(string placementId) {
            EnsureRunner();
            return placementId != null && zones.TryGetValue(placementId, out var zone) && zone.state == ZoneState.Loaded;
        }

        /// <summary>Shows a loaded ad; it closes after showDuration and the zone then loads its next ad.</summary>
        public static void Show(string placementId) {
            EnsureRunner();
            if (!IsLoaded(placementId)) {
                Debug.LogWarning("Adivery: no ad loaded for placement " + placementId);
                return;
            }
            var zone = zones[placementId];
            zone.state = ZoneState.Showing;
            zone.readyAt = Now + showDuration;
            shownAds.Add(placementId);
            Debug.Log("Adivery: showing an ad of " + placementId);
        }

        internal static void ReportError(AdiveryError error) {
            foreach (var l in listeners.ToArray()) l.RaiseError(error);
        }

        //======================================================================
        // Test controls
        //======================================================================

        /// <summary>The zone stops loading: each load attempt reports OnError and nothing loads.</summary>
        public static void FailZone(string placementId) {
            EnsureRunner();
            failingZones.Add(placementId);
            if (zones.TryGetValue(placementId, out var zone) && zone.state == ZoneState.Loaded) StartLoading(zone);
        }

        /// <summary>Ads of this zone close without reward, as if skipped.</summary>
        public static void CloseUnrewarded(string placementId) {
            EnsureRunner();
            unrewardedZones.Add(placementId);
        }

        /// <summary>Whether the phone supports Adivery: false makes IsAdiverySupported answer no until set back.</summary>
        public static void SetSupported(bool value) {
            EnsureRunner();
            supported = value;
        }

        /// <summary>Undoes FailZone and CloseUnrewarded for a zone; a failed zone that was prepared loads again.</summary>
        public static void RestoreZone(string placementId) {
            EnsureRunner();
            failingZones.Remove(placementId);
            unrewardedZones.Remove(placementId);
            if (zones.TryGetValue(placementId, out var zone) && zone.state == ZoneState.Failed) StartLoading(zone);
        }

        /// <summary>Forgets every zone, listener, banner, shown ad and test control (the delays stay).</summary>
        public static void ResetState() {
            zones.Clear();
            listeners.Clear();
            failingZones.Clear();
            unrewardedZones.Clear();
            banners.Clear();
            shownAds.Clear();
            appId = null;
            supported = true;
        }

        //======================================================================
        // Simulation
        //======================================================================

        internal static double Now => Time.realtimeSinceStartupAsDouble;

        internal static bool IsFailing(string placementId) => placementId != null && failingZones.Contains(placementId);

        static void Prepare(string placementId, bool rewarded) {
            EnsureRunner();
            if (placementId == null) return;
            if (zones.TryGetValue(placementId, out var existing) && existing.state != ZoneState.Failed) return;
            var zone = new Zone { placementId = placementId, rewarded = rewarded };
            zones[placementId] = zone;
            StartLoading(zone);
        }

        static void StartLoading(Zone zone) {
            zone.state = ZoneState.Loading;
            zone.readyAt = Now + loadDelay;
        }

        /// <summary>Called each frame by the hidden runner.</summary>
        internal static void Tick() {
            double now = Now;
            foreach (var zone in new List<Zone>(zones.Values)) {
                if (now < zone.readyAt) continue;
                if (zone.state == ZoneState.Loading) {
                    if (failingZones.Contains(zone.placementId)) {
                        zone.state = ZoneState.Failed;
                        var error = new AdiveryError { PlacementId = zone.placementId, Reason = "No fill" };
                        foreach (var l in listeners.ToArray()) l.RaiseError(error);
                    }
                    else {
                        zone.state = ZoneState.Loaded;
                        foreach (var l in listeners.ToArray()) {
                            if (zone.rewarded) l.RaiseRewardedAdLoaded(zone.placementId);
                            else l.RaiseInterstitialAdLoaded(zone.placementId);
                        }
                    }
                }
                else if (zone.state == ZoneState.Showing) {
                    StartLoading(zone);
                    if (zone.rewarded) {
                        var reward = new AdiveryReward { PlacementId = zone.placementId, IsRewarded = !unrewardedZones.Contains(zone.placementId) };
                        Debug.Log("Adivery: the ad of " + zone.placementId + " closed " + (reward.IsRewarded ? "rewarded" : "unrewarded"));
                        foreach (var l in listeners.ToArray()) l.RaiseRewardedAdClosed(reward);
                    }
                    else Debug.Log("Adivery: the ad of " + zone.placementId + " closed");
                }
            }
            foreach (var banner in banners.ToArray()) banner.Tick(now);
        }

        /// <summary>
        /// Makes sure the hidden frame driver exists. Its loss means the host reset the engine, which ends
        /// this run of the SDK too, so the state is cleared then.
        /// </summary>
        internal static void EnsureRunner() {
            if (runner != null) return;
            if (runnerCreated) ResetState();
            var go = new GameObject("[Adivery]");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<AdiveryRunner>();
            runnerCreated = true;
        }
    }

    /// <summary>Hidden component that drives the SDK's timers from the frame loop.</summary>
    internal class AdiveryRunner : MonoBehaviour {
        void Update() => Adivery.Tick();
    }

    /// <summary>A banner placement: LoadAd loads it after a short time (never, for a failing zone); Show and Hide set whether it is on screen.</summary>
    public class BannerAd {
        public const int TYPE_BANNER = 0;
        public const int POSITION_BOTTOM = 1;

        public string placementId { get; }
        public int type { get; }
        public int position { get; }
        public bool isLoaded { get; private set; }
        public bool isShowing { get; private set; }
        public bool isDestroyed { get; private set; }

        public event EventHandler OnAdLoaded;

        double loadAt = double.MaxValue;

        public BannerAd(string placementId, int type, int position) {
            this.placementId = placementId;
            this.type = type;
            this.position = position;
        }

        public void LoadAd() {
            if (isDestroyed) return;
            Adivery.EnsureRunner();
            loadAt = Adivery.Now + Adivery.loadDelay;
            if (!Adivery.banners.Contains(this)) Adivery.banners.Add(this);
        }

        public void Show() {
            if (isLoaded && !isDestroyed) isShowing = true;
        }

        public void Hide() => isShowing = false;

        public void Destroy() {
            isDestroyed = true;
            isShowing = false;
            Adivery.banners.Remove(this);
        }

        internal void Tick(double now) {
            if (isDestroyed || now < loadAt) return;
            loadAt = double.MaxValue;
            if (Adivery.IsFailing(placementId)) {
                Adivery.ReportError(new AdiveryError { PlacementId = placementId, Reason = "No ad available" });
                return;
            }
            isLoaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
