using System;
using PlayFab.Json;

/// <summary>
/// The leagues from the title data matching_data: each league starts at a minimal rating, and
/// ResetNumber is how many online games a rating period holds.
/// </summary>
[Serializable]
public class PlayerLeaguesDescriptor
{
    [JsonProperty(PropertyName = "reset")]
    public int ResetNumber;

    [JsonProperty(PropertyName = "leagues")]
    public League[] Leagues;

    [Serializable]
    public class League
    {
        [JsonProperty(PropertyName = "name")]
        public string Name;

        [JsonProperty(PropertyName = "min")]
        public int MinRating;
    }

    /// <summary>
    /// The league with the highest minimal rating that the rating reaches; the first one below all.
    /// </summary>
    public League GetLeague(int rating)
    {
        var result = Leagues[0];
        foreach (var league in Leagues)
        {
            if (league.MinRating <= rating && league.MinRating >= result.MinRating)
            {
                result = league;
            }
        }

        return result;
    }
}
