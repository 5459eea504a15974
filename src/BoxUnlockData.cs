/*
 * Reads the "server_time" and "unlock_time" numbers of a box unlock reply into ints, unboxing each
 * as ulong first. ToString shows both values.
 */
using PlayFab.Json;

public class BoxUnlockData
{
    public int ServerTime;
    public int UnlockTime;

    public BoxUnlockData(JsonObject jsonObject)
    {
        ServerTime = (int) (ulong) jsonObject["server_time"];
        UnlockTime = (int) (ulong) jsonObject["unlock_time"];
    }

    public override string ToString()
    {
        return string.Format("ServerTime: {0}, UnlockTime: {1}", ServerTime, UnlockTime);
    }
}
