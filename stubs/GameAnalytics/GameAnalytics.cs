// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): Initialize succeeds and events print.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined, Source, Sink }

    /// <summary>
    /// Events only print here; the real SDK queues them and sends them to the GameAnalytics
    /// servers.
    /// </summary>
    public static class GameAnalytics
    {
        public static void Initialize() => Engine.Print("[analytics] GameAnalytics initialized");

        public static void NewDesignEvent(string eventName) => Engine.Print("[analytics] " + eventName);

        public static void NewDesignEvent(string eventName, IDictionary<string, object> fields) =>
            Engine.Print("[analytics] " + eventName + " " + string.Join(" ", Format(fields)));

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            Engine.Print($"[analytics] resource {flowType} {currency} {amount} {itemType} {itemId}");

        private static IEnumerable<string> Format(IDictionary<string, object> fields)
        {
            foreach (var p in fields) yield return p.Key + "=" + p.Value;
        }
    }
}
