/*
 * Holds matching figures for one character, mapped from short JSON keys. These are "charId", the
 * current and previous rating, and a "count" value exposed as CurrentOnlineCount. ToString lists
 * all four fields.
 */
using System;

using PlayFab.Json;

[Serializable]
public class CharacterMatchingData
{
    [JsonProperty(PropertyName = "charId")]
    public string CharacterId;

    [JsonProperty(PropertyName = "currRating")]
    public int CurrentRating;

    [JsonProperty(PropertyName = "count")]
    public int CurrentOnlineCount;

    [JsonProperty(PropertyName = "prevRating")]
    public int PreviousRating;

     public override string ToString()
     {
         return string.Format(
             "CharacterId: {0}, CurrentRating: {1}, CurrentOnlineCount: {2}, PreviousRating: {3}", CharacterId,
             CurrentRating, CurrentOnlineCount, PreviousRating);
     }
}
