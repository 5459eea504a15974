/*
 * Holds a character id and its ultimate level, mapped from the JSON keys "charId" and "ultLvl",
 * with a readable ToString.
 */
using System;

using PlayFab.Json;
[Serializable]
public class CharacterLevelData
{
    [JsonProperty(PropertyName = "charId")]
    public string CharacterId;
    [JsonProperty(PropertyName = "ultLvl")]
    public int UltimateLevel;

        public override string ToString()
        {
            return string.Format("CharacterId: {0}, UltimateLevel: {1}", CharacterId, UltimateLevel);
        }
}
