// Stand-in for the Photon Unity Networking (PUN 1) client API. Offline mode runs in process: the
// room is local, this player is its master, and RPCs run at once for the targets that include
// this player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }
}

public static class Extensions
{
    public static string ToStringFull(this System.Collections.IDictionary dict)
    {
        var parts = new List<string>();
        foreach (System.Collections.DictionaryEntry e in dict)
            parts.Add(e.Key + "=" + (e.Value == null ? "null" : "(" + e.Value.GetType().Name + ")" + e.Value));
        return "{" + string.Join(", ", parts) + "}";
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum DisconnectCause { DisconnectByServer, ExceptionOnConnect, Exception, MaxCcuReached, InvalidAuthentication }

public enum MatchmakingMode : byte { FillRoom, SerialMatching, RandomMatching }

public enum LobbyType : byte { Default, SqlLobby, AsyncRandomLobby }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public int PlayerTtl;
    public bool IsOpen = true;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class PhotonPlayer
{
    public readonly int ID;
    public string NickName;
    public bool IsLocal;

    public PhotonPlayer(int id, string nickName, bool isLocal)
    {
        ID = id;
        NickName = nickName;
        IsLocal = isLocal;
    }

    /// <summary>A player of the current room by id, or null.</summary>
    public static PhotonPlayer Find(int id) => PhotonNetwork.room?.Players.Find(p => p.ID == id);

    public bool IsMasterClient => PhotonNetwork.room != null && PhotonNetwork.room.MasterClientId == ID;
    public override string ToString() => "#" + ID + " " + NickName;
}

public class Room
{
    public string Name;
    public byte MaxPlayers;
    public string[] PropertiesListedInLobby;
    internal int MasterClientId;
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    private bool _isOpen = true;

    public Hashtable CustomProperties { get; } = new Hashtable();
    public int PlayerCount => Players.Count;

    public bool IsOpen
    {
        get => _isOpen;
        set
        {
            _isOpen = value;
            PhotonNetwork.Client?.SetOpen(value);
        }
    }

    internal void SetOpenSilently(bool open) => _isOpen = open;

    /// <summary>Merges the changes; a null value removes its key.</summary>
    public void SetCustomProperties(Hashtable changes)
    {
        Merge(changes);
        PhotonNetwork.Client?.SetProperties(changes);
        if (PhotonNetwork.Client == null) PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", changes);
    }

    internal void Merge(Hashtable changes)
    {
        foreach (var p in changes)
        {
            if (p.Value == null) CustomProperties.Remove(p.Key);
            else CustomProperties[p.Key] = p.Value;
        }
    }
}

/// <summary>What the online side of PhotonNetwork does; set when a server is reached.</summary>
internal interface IPhotonClient
{
    void SetOpen(bool open);
    void SetProperties(Hashtable changes);
    void Rpc(string method, PhotonTargets targets, object[] args);
    void JoinRandom(Hashtable filter, TypedLobby lobby);
    void Create(string name, RoomOptions options, TypedLobby lobby);
    void Leave();
    void Disconnect();
    double Time { get; }
}

public static class PhotonNetwork
{
    private static bool _offlineMode;
    internal static IPhotonClient Client;

    /// <summary>Host API: the server stand-in's address, "host:port".</summary>
    public static string ServerAddress = "127.0.0.1:5056";


    public static bool connected { get; internal set; }
    public static Room room { get; internal set; }
    public static PhotonPlayer player { get; internal set; } = new PhotonPlayer(-1, "", true);
    public static bool inRoom => room != null;
    public static bool isMasterClient => room != null && room.MasterClientId == player.ID;
    public static double time => Client != null ? Client.Time : UnityEngine.Time.time;

    public static string playerName
    {
        get => player.NickName;
        set => player.NickName = value;
    }

    public static bool offlineMode
    {
        get => _offlineMode;
        set
        {
            if (value == _offlineMode) return;
            _offlineMode = value;
            if (value)
            {
                connected = true;
                player = new PhotonPlayer(1, player.NickName, true);
                Send("OnConnectedToMaster");
            }
            else
            {
                room = null;
                connected = false;
            }
        }
    }

    /// <summary>Forgets the connection, as a new start of the program would.</summary>
    internal static void Reset()
    {
        Client?.Disconnect();
        Client = null;
        _offlineMode = false;
        connected = false;
        room = null;
        player = new PhotonPlayer(-1, "", true);
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        Debug.Log("[photon] connecting to " + ServerAddress);
        // Connects to ServerAddress at once and reports a failure through
        // OnFailedToConnectToPhoton before returning. PUN instead takes the server from the
        // PhotonServerSettings asset, starts connecting and returns before the connection is made.
        if (PhotonClient.Connect(ServerAddress, gameVersion)) return true;
        Send("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        return false;
    }

    public static bool JoinRandomRoom(Hashtable expectedProperties, byte expectedMaxPlayers, MatchmakingMode mode, TypedLobby lobby, string sqlFilter)
    {
        if (Client == null)
        {
            // With no server client this always fails through OnPhotonRandomJoinFailed, even in
            // offline mode. PUN in offline mode instead makes and joins a local offline room.
            Send("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
            return false;
        }
        Client.JoinRandom(expectedProperties, lobby);
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
    {
        if (Client != null)
        {
            Client.Create(roomName, options, lobby);
            return true;
        }
        room = new Room { Name = roomName ?? Guid.NewGuid().ToString("N"), MaxPlayers = options.MaxPlayers, PropertiesListedInLobby = options.CustomRoomPropertiesForLobby, MasterClientId = player.ID };
        room.IsOpen = options.IsOpen;
        if (options.CustomRoomProperties != null) room.Merge(options.CustomRoomProperties);
        room.Players.Add(player);
        Send("OnCreatedRoom");
        Send("OnJoinedRoom");
        return true;
    }

    public static bool LeaveRoom()
    {
        if (Client != null) Client.Leave();
        room = null;
        Send("OnLeftRoom");
        return true;
    }

    public static void Disconnect()
    {
        if (Client != null)
        {
            Client.Disconnect();
            return;
        }
        _offlineMode = false;
        room = null;
        connected = false;
        Send("OnDisconnectedFromPhoton");
    }

    /// <summary>Sends a PUN callback to every running PunBehaviour.</summary>
    internal static void Send(string callback, params object[] args)
    {
        // Here only enabled PunBehaviours get the callback. PUN sends its callbacks with Unity's
        // SendMessage to every MonoBehaviour that has a method of that name, whether or not it
        // derives from PunBehaviour.
        foreach (var b in Engine.FindAll<Photon.PunBehaviour>().ToArray())
            if (b && b.enabled) Engine.Call(b, callback, args);
    }

    /// <summary>Runs an RPC on this client: every [PunRPC] method of that name on the view's object.</summary>
    internal static void Invoke(PhotonView view, string method, object[] args)
    {
        foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            var info = mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info == null || !info.IsDefined(typeof(PunRPC))) continue;
            var parameters = info.GetParameters();
            var converted = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                var value = i < args.Length ? args[i] : null;
                // Missing arguments are filled with null, and values that do not fit are converted
                // to the parameter type. PUN calls an RPC method only when the argument count and
                // types match its parameters, and otherwise logs an error.
                converted[i] = value == null || type.IsInstanceOfType(value) ? value
                    : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
            }
            try { info.Invoke(mb, converted); }
            catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
        }
    }
}

/// <summary>Takes the online client's messages on the frame loop, as PUN's handler does.</summary>
public class PhotonHandler : MonoBehaviour
{
    /// <summary>
    /// Does nothing in this stub. In PUN it stops the background thread that keeps acknowledging
    /// the connection while the main loop is not servicing it.
    /// </summary>
    public static void StopFallbackSendAckThread() { }

    private void Update() => (PhotonNetwork.Client as PhotonClient)?.Service();
}

public class PhotonView : MonoBehaviour
{
    public int viewID = 1;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.Client != null)
        {
            PhotonNetwork.Client.Rpc(methodName, target, parameters);
            return;
        }
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
        PhotonNetwork.Invoke(this, methodName, parameters);
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>PUN's callbacks, sent by PhotonNetwork to every running PunBehaviour.</summary>
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
        public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
    }
}
