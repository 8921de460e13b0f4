// Stand-in for the GameAnalytics SDK: records and logs every event sent and serves remote-config values from a local settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace GameAnalyticsSDK {
    /// <summary>
    /// Records each analytics call as a GASentEvent in sentEvents and logs it, where the real
    /// GameAnalytics SDK sends events to its servers; remote configs come from a local JSON file
    /// read at Initialize, and an Engine.Resetting handler clears the events, configs, initialized
    /// flag and remote-config listeners.
    /// </summary>
    public enum GAProgressionStatus { Undefined = 0, Start = 1, Complete = 2, Fail = 3 }

    public enum GAErrorSeverity { Undefined = 0, Debug = 1, Info = 2, Warning = 3, Error = 4, Critical = 5 }

    public enum GAResourceFlowType { Undefined = 0, Source = 1, Sink = 2 }

    /// <summary>The answers to an iOS tracking-authorization request.</summary>
    public interface IGameAnalyticsATTListener {
        void GameAnalyticsATTListenerNotDetermined();
        void GameAnalyticsATTListenerRestricted();
        void GameAnalyticsATTListenerDenied();
        void GameAnalyticsATTListenerAuthorized();
    }

    /// <summary>One event as the game sent it: its kind and its values in the order given.</summary>
    public class GASentEvent {
        public string kind;
        public object[] values;

        public GASentEvent(string kind, params object[] values) {
            this.kind = kind;
            this.values = values;
        }

        public override string ToString() => kind + "(" + string.Join(", ", values.Select(v => v?.ToString() ?? "null")) + ")";
    }

    public static class GameAnalytics {
        /// <summary>Where Initialize reads the remote configs: a flat JSON object of string keys and values.</summary>
        public static string RemoteConfigPath => Path.Combine(Application.streamingAssetsPath, "GameAnalytics", "remote-config.json");

        /// <summary>Every event sent, in order (kinds: design, progression, business, resource, error, dimension).</summary>
        public static readonly List<GASentEvent> sentEvents = new List<GASentEvent>();

        public static bool isInitialized { get; private set; }

        public static event Action OnRemoteConfigsUpdatedEvent;

        static readonly Dictionary<string, string> remoteConfigs = new Dictionary<string, string>();

        static GameAnalytics() {
            Engine.Resetting += () => {
                sentEvents.Clear();
                remoteConfigs.Clear();
                isInitialized = false;
                OnRemoteConfigsUpdatedEvent = null;
                Engine.Updated -= RaiseRemoteConfigsUpdated;
            };
        }

        /// <summary>
        /// Unlike the real SDK, which fetches remote configs over the network, this loads them from
        /// the local file and raises OnRemoteConfigsUpdatedEvent once, on the next raising of
        /// Engine.Updated; removing the handler before adding it keeps repeated calls from raising
        /// it twice.
        /// </summary>
        public static void Initialize() {
            isInitialized = true;
            LoadRemoteConfigs();
            Engine.Updated -= RaiseRemoteConfigsUpdated;
            Engine.Updated += RaiseRemoteConfigsUpdated;
        }

        /// <summary>Answers at once: there is no tracking prompt on Android.</summary>
        public static void RequestTrackingAuthorization(IGameAnalyticsATTListener listener) {
            listener?.GameAnalyticsATTListenerNotDetermined();
        }

        public static void NewDesignEvent(string eventName) => Record("design", eventName);

        public static void NewDesignEvent(string eventName, float eventValue) => Record("design", eventName, eventValue);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) =>
            Record("progression", status, progression01);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, int score) =>
            Record("progression", status, progression01, score);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02) =>
            Record("progression", status, progression01, progression02);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, int score) =>
            Record("progression", status, progression01, progression02, score);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03) =>
            Record("progression", status, progression01, progression02, progression03);

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03, int score) =>
            Record("progression", status, progression01, progression02, progression03, score);

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) =>
            Record("business", currency, amount, itemType, itemId, cartType);

        public static void NewErrorEvent(GAErrorSeverity severity, string message) => Record("error", severity, message);

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Record("resource", flowType, currency, amount, itemType, itemId);

        public static void SetCustomDimension01(string customDimension) => Record("dimension", 1, customDimension);

        public static void SetCustomDimension02(string customDimension) => Record("dimension", 2, customDimension);

        public static void SetCustomDimension03(string customDimension) => Record("dimension", 3, customDimension);

        /// <summary>The value read from the settings file at Initialize, or the default before that or for a missing key.</summary>
        public static string GetRemoteConfigsValueAsString(string key, string defaultValue) =>
            key != null && remoteConfigs.TryGetValue(key, out var value) ? value : defaultValue;

        static void Record(string kind, params object[] values) {
            var sent = new GASentEvent(kind, values);
            sentEvents.Add(sent);
            Debug.Log("GameAnalytics: " + sent);
        }

        static void LoadRemoteConfigs() {
            remoteConfigs.Clear();
            string path = RemoteConfigPath;
            if (!File.Exists(path)) return;
            try {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (var property in doc.RootElement.EnumerateObject()) {
                    var v = property.Value;
                    remoteConfigs[property.Name] = v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                }
            }
            catch (Exception e) {
                Debug.LogError("GameAnalytics: could not read remote configs from " + path + ": " + e.Message);
            }
        }

        static void RaiseRemoteConfigsUpdated() {
            Engine.Updated -= RaiseRemoteConfigsUpdated;
            OnRemoteConfigsUpdatedEvent?.Invoke();
        }
    }
}
