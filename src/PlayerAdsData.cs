/*
 * Ad counters deserialized from the JSON keys "remains" and "skip_time" through PlayFab.Json.
 */
using PlayFab.Json;

[System.Serializable]
public class PlayerAdsData
{
    //Json data
    [JsonProperty(PropertyName = "remains")]
    public int RemainsCounter;
    
    [JsonProperty(PropertyName = "skip_time")]
    public int SkipTime;
}
