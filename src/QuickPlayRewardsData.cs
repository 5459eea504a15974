using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// The rewards of a finished quick play: coins, box points (less the price of a box when they
/// reached the limit), the box itself and the character's new rating.
/// </summary>
public class QuickPlayRewardsData
{
    public int CollectedCoins;
    public int BoxPointsReward;
    public int BoxPointsPrice;
    public ItemInstance BoxReward;
    public CharacterMatchingData ResultRating;

    public QuickPlayRewardsData(JsonObject jsonObject, int collectedCoins)
    {
        CollectedCoins = collectedCoins;
        BoxPointsReward = (int) (ulong) jsonObject["box_points"];
        BoxPointsPrice = (int) (ulong) jsonObject["box_points_price"];

        object box;
        if (jsonObject.TryGetValue("box", out box) && box != null)
        {
            BoxReward = PlayfabHelper.ParseItemInstance((JsonObject) box);
        }

        object rating;
        if (jsonObject.TryGetValue("rating", out rating) && rating != null)
        {
            ResultRating = PlayFabSimpleJson.DeserializeObject<CharacterMatchingData>(PlayFabSimpleJson.SerializeObject(rating));
        }
    }

    public override string ToString()
    {
        return string.Format("CollectedCoins: {0}, BoxPointsReward: {1}, BoxPointsPrice: {2}, BoxReward: {3}, ResultRating: {4}",
            CollectedCoins, BoxPointsReward, BoxPointsPrice, BoxReward == null ? "none" : BoxReward.ItemId, ResultRating);
    }
}
