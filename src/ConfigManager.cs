/*
 * Builds Photon room custom properties, tracks room slots and keeps local settings.
 * GetPhotonRoomCustomProperties fills one shared Hashtable with a new random seed, the game mode
 * name and the player's league. The slot helpers treat a room as slots 0 to maxSlots-1, keyed "SL"
 * plus the index; a slot is taken when its key is present, and its value is a player id. Audio and
 * sensitivity are read from PlayerPrefs into Settings at Init, and the setters write them back.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class ConfigManager : MonoBehaviour
{
    private const string GameModeKey = "mode";
    public const string LeagueKey = "league";
    private const string RandomSeedKey = "RS";
    private const string RoomSlotPrefixKey = "SL";
    private const string AudioKey = "audio";
    private const string SensitivityKey = "sensitivity";
    
    /// <summary>
    /// One table is reused, so each call overwrites the earlier values and hands out the same
    /// object.
    /// </summary>
    private Hashtable _photonRoomCustomRoomProperties;

    internal SettingsData Settings;

    public void Init()
    {
        InitPhotonRoomCustomProperties();
        Settings = ReadSettings();
    }

    private SettingsData ReadSettings()
    {
        return new SettingsData()
        {
            Audio = IsAudioEnabled(),
            Sensitivity = GetMouseSensitivity()
        };
    }

    private void InitPhotonRoomCustomProperties()
    {
        _photonRoomCustomRoomProperties = new Hashtable
        {
            {RandomSeedKey, 0},
        };
    }

    public Hashtable GetPhotonRoomCustomProperties(GameMode gameMode)
    {
        Random.InitState(System.DateTime.Now.Millisecond);
        // Random.Range excludes its int maximum, so the seed can be any int except int.MaxValue.
        _photonRoomCustomRoomProperties[RandomSeedKey] = Random.Range(int.MinValue, int.MaxValue);

        _photonRoomCustomRoomProperties[GameModeKey] = gameMode.ToString();

        _photonRoomCustomRoomProperties[LeagueKey] = GameManager.Instance.PlayerManager.GetCurrentCharacterLeague();

        return _photonRoomCustomRoomProperties;
    }

    public int GetPhotonRoomRandomSeed(Hashtable roomProperties)
    {
        // The cast throws if the key is missing or its value is not a boxed int.
        return (int)roomProperties[RandomSeedKey];
    }

    /// <summary>
    /// Prefers the slot matching the player id. For example, playerId 2 with maxSlots 4 gets slot 1
    /// if SL1 is absent; otherwise the highest free slot counting down from 3 is used, and -1 is
    /// returned when every slot is taken.
    /// </summary>
    public int GetPhotonRoomFreeSlot(Hashtable roomProperties, int maxSlots, int playerId)
    {
        if(playerId > 0
           && playerId <= maxSlots
           && !roomProperties.ContainsKey(GetPhotonRoomSlotKey(playerId - 1)))
        {
            return playerId - 1;
        }

        for (int slot = maxSlots -1; slot >= 0 ; slot--)
        {
            if(!roomProperties.ContainsKey(GetPhotonRoomSlotKey(slot)))
            {
                return slot;
            }
        }

        Debug.LogWarning("Free room slot not found: " + roomProperties.ToStringFull());
        return -1;
    }

    public int GetRoomSlotIndexByPlayerId(Hashtable roomProperties, int playerId, int maxSlots)
    {
        for (int slot = 0; slot < maxSlots; slot++)
        {
            var key = GetPhotonRoomSlotKey(slot);
            // The key is checked first so empty slots are skipped; the cast assumes each stored
            // slot value is an int.
            if (roomProperties.ContainsKey(key) && (int) roomProperties[key] == playerId)
            {
                return slot;
            }
        }
        
        Debug.LogWarning("Room slot not found: properties" + roomProperties.ToStringFull() + " playerId=" + playerId);
        return -1;
    }

    public string GetPhotonRoomSlotKey(int slotIndex)
    {
        // For example, slot 3 gives the key "SL3".
        return RoomSlotPrefixKey + slotIndex;
    }

    public int GetFreeRoomSlotsAmount(Hashtable roomProperties, int maxSlots)
    {
        int freeRoomsSlots = 0;
        for (int slot = 0; slot < maxSlots; slot++)
        {
            var key = GetPhotonRoomSlotKey(slot);
            if(!roomProperties.ContainsKey(key))
            {
                freeRoomsSlots++;
            }
        }
        return freeRoomsSlots;
    }

    #region Settings

    public bool IsAudioEnabled()
    {
        if (PlayerPrefs.HasKey(AudioKey))
        {
            // A stored 0 means enabled and any other value means disabled; with no stored key,
            // audio defaults to on.
            return PlayerPrefs.GetInt(AudioKey) == 0;
        }

        return true;
    }

    public void SetAudioEnabled(bool audioEnabled)
    {
        Settings.Audio = audioEnabled;
        // Writes the same encoding IsAudioEnabled reads: 0 for on, 1 for off.
        PlayerPrefs.SetInt(AudioKey, audioEnabled ? 0 : 1);
    }

    private MouseSensitivity GetMouseSensitivity()
    {
        if (PlayerPrefs.HasKey(SensitivityKey))
        {
            // The stored int is cast back to the enum without a range check; Normal is used only
            // when nothing is stored.
            return (MouseSensitivity) PlayerPrefs.GetInt(SensitivityKey);
        }

        return MouseSensitivity.Normal;
    }

    public void SetMouseSensitivity(MouseSensitivity mouseSensitivity)
    {
        Settings.Sensitivity = mouseSensitivity;
        PlayerPrefs.SetInt(SensitivityKey, (int) mouseSensitivity);
    }
    #endregion
}
