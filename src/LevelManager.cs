/*
 * Holds per-level price and reward entries parsed from a JSON array and answers level lookups
 * against them. SetupLevelConfig must run before either query, since both walk LevelConfigs
 * directly.
 */
using System;
using UnityEngine;
using PlayFab.Json;

public class LevelManager : MonoBehaviour
{
    [ElementNameAttribute("Level")]
    public LevelConfig[] LevelConfigs;

    #region Config
    [Serializable]
    public class LevelConfig
    {
        [JsonProperty(PropertyName = "lvl")]
        public int Level;
        [JsonProperty(PropertyName = "price")]
        public int Price;
        [JsonProperty(PropertyName = "reward")]
        public float Reward;
    }
    #endregion

    #region JSON Deserialize
    public void SetupLevelConfig(string levelConfigJson)
    {
        var jsonSerializer = new SimpleJsonInstance();
        LevelConfigs = jsonSerializer.DeserializeObject<LevelConfig[]>(levelConfigJson);
    }
    #endregion

    public void Init()
    {
    }

    /// <summary>
    /// Returns the first entry whose Level equals nextLevel, or null when none matches.
    /// </summary>
    public LevelConfig GetUpgradeUltimateConfig(int nextLevel)
    {
        foreach (var config in LevelConfigs)
        {
            if (config.Level == nextLevel)
                return config;
        }
        return null;
    }

    public float GetUltimateAdditionalDuration(int ultimateLevel)
    {
        float ultimateTime = 0;
        // Stops at the first entry above ultimateLevel, so entries must be in ascending Level
        // order; rewards 1, 2, 3 for levels 1 to 3 with ultimateLevel 2 give 3.
        foreach (var timeConfig in LevelConfigs)
        {
            if (timeConfig.Level <= ultimateLevel)
            {
                ultimateTime += timeConfig.Reward;
            }
            else
                break;
        }
        return ultimateTime;
    }
}
