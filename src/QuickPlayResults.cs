/// <summary>
/// What the game sends to onFinishQuickPlay: the place and the coins collected in the race.
/// </summary>
[System.Serializable]
public class QuickPlayResults
{
    public int position;
    public int coins;

    public QuickPlayResults(int position, int coins)
    {
        this.position = position;
        this.coins = coins;
    }
}
