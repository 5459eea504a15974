/*
 * Sends game events to GameAnalytics. Unlock events go through SendEvent, which turns alternating
 * keys and values into the fields of one design event.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;

/// <summary>
/// Sends the game's events to GameAnalytics: an event name with key and value pairs, resource
/// changes and unlocks.
/// </summary>
public static class AnalyticsHelper
{
    public static void SendEvent(string eventName, params object[] keysAndValues)
    {
        var fields = new Dictionary<string, object>();
        // Reads the arguments as pairs; an unpaired last key is dropped, and a repeated key keeps
        // its last value.
        for (var i = 0; i + 1 < keysAndValues.Length; i += 2)
        {
            fields[keysAndValues[i].ToString()] = keysAndValues[i + 1];
        }

        GameAnalytics.NewDesignEvent(eventName, fields);
    }

    public static void SendChangeResourcesEvent(CurrencyType currencyType, int dx, ReasonType reasonType, string reasonId)
    {
        // Zero counts as a source, and -50 becomes a sink of 50.
        var flow = dx >= 0 ? GAResourceFlowType.Source : GAResourceFlowType.Sink;
        GameAnalytics.NewResourceEvent(flow, currencyType.ToString(), System.Math.Abs(dx), reasonType.ToString(), reasonId);
    }

    public static void SendUnlockEvent(string itemClass, string itemId, string source)
    {
        SendEvent("item_unlocked", "class", itemClass, "id", itemId, "source", source);
    }
}
