// Small working replacement of GameAnalytics' MiniJSON utility: parses with System.Text.Json into MiniJSON's object graph.
using System.Collections.Generic;
using System.Text.Json;

namespace GameAnalyticsSDK.Utilities {
    public static class GA_MiniJSON {
        /// <summary>
        /// Returns Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null;
        /// null also for text that is not JSON.
        /// </summary>
        public static object Deserialize(string json) {
            if (json == null) return null;
            try {
                using var doc = JsonDocument.Parse(json);
                return Convert(doc.RootElement);
            }
            catch (JsonException) {
                return null;
            }
        }

        static object Convert(JsonElement e) {
            switch (e.ValueKind) {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(Convert(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
