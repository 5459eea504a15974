/*
 * Maps the JSON field "duration_seconds" of a box's custom data to an int.
 */
using PlayFab.Json;

public class BoxCustomData
{
    [JsonProperty(PropertyName = "duration_seconds")] public int DurationSeconds;
}
