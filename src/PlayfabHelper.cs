/*
 * Converts an item instance from cloud-script JSON into the PlayFab client model. It fills the id,
 * instance id, class and display name, and copies any custom data as strings.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using PlayFab.Json;

public static class PlayfabHelper
{
    /// <summary>
    /// Reads an item instance as cloud script sends it.
    /// </summary>
    public static ItemInstance ParseItemInstance(JsonObject json)
    {
        var instance = new ItemInstance
        {
            ItemId = GetString(json, "ItemId"),
            ItemInstanceId = GetString(json, "ItemInstanceId"),
            ItemClass = GetString(json, "ItemClass"),
            DisplayName = GetString(json, "DisplayName"),
        };

        object customData;
        // CustomData is created only when the JSON holds an object there; otherwise it is not
        // assigned.
        if (json.TryGetValue("CustomData", out customData) && customData is JsonObject)
        {
            instance.CustomData = new Dictionary<string, string>();
            foreach (var pair in (JsonObject) customData)
            {
                instance.CustomData[pair.Key] = pair.Value == null ? null : pair.Value.ToString();
            }
        }

        return instance;
    }

    private static string GetString(JsonObject json, string key)
    {
        object value;
        // Missing keys and null values both give null; any other value becomes its ToString text.
        return json.TryGetValue(key, out value) && value != null ? value.ToString() : null;
    }
}
