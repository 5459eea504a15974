// Stand-in for PUN's online connection: talks to the Photon server stand-in (stubs/PhotonServer)
// over TCP, one JSON message a line, and takes the server's messages on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using UnityEngine;

internal class PhotonClient : IPhotonClient
{
    private readonly TcpClient _socket;
    private readonly NetworkStream _stream;
    private readonly StringBuilder _pending = new StringBuilder();
    private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
    private double _offset;

    /// <summary>Requests whose answer has not come yet; the frame waits for it a little, so that fast runs keep up.</summary>
    private int _awaiting;

    private PhotonClient(TcpClient socket)
    {
        _socket = socket;
        _stream = socket.GetStream();
    }

    public double Time => UnityEngine.Time.realtimeSinceStartup + _offset;

    /// <summary>Connects to "host:port"; false when no server answers.</summary>
    public static bool Connect(string address, string gameVersion)
    {
        var parts = address.Split(':');
        TcpClient socket;
        try { socket = new TcpClient(parts[0], int.Parse(parts[1])) { NoDelay = true }; }
        catch (SocketException) { return false; }
        var client = new PhotonClient(socket);
        PhotonNetwork.Client = client;
        var handler = new GameObject("PhotonMono").AddComponent<PhotonHandler>();
        UnityEngine.Object.DontDestroyOnLoad(handler.gameObject);
        client.Write(new JsonObject { ["op"] = "hello", ["name"] = PhotonNetwork.playerName, ["version"] = gameVersion }, true);
        return true;
    }

    private void Write(JsonObject message, bool answered = false)
    {
        if (answered) _awaiting++;
        try
        {
            var bytes = Encoding.UTF8.GetBytes(message.ToJsonString() + "\n");
            _stream.Write(bytes, 0, bytes.Length);
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            Drop();
        }
    }

    /// <summary>Reads what has arrived and handles each whole message.</summary>
    public void Service()
    {
        var buffer = new byte[8192];
        try
        {
            // While a request is unanswered, the frame can block for up to one second (Poll takes
            // microseconds) waiting for data, whereas PUN's own service returns at once.
            if (_awaiting > 0) _socket.Client.Poll(1000000, SelectMode.SelectRead);
            while (_socket.Connected && _stream.DataAvailable)
            {
                var n = _stream.Read(buffer, 0, buffer.Length);
                var chars = new char[_decoder.GetCharCount(buffer, 0, n)];
                _decoder.GetChars(buffer, 0, n, chars, 0);
                _pending.Append(chars);
            }
            if (_socket.Client.Poll(0, SelectMode.SelectRead) && _socket.Available == 0) throw new System.IO.IOException("closed");
        }
        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
        {
            Drop();
            return;
        }
        var text = _pending.ToString();
        var end = text.LastIndexOf('\n');
        if (end < 0) return;
        _pending.Remove(0, end + 1);
        foreach (var line in text.Substring(0, end).Split('\n'))
        {
            if (PhotonNetwork.Client != this) return;
            Dispatch(JsonNode.Parse(line).AsObject());
        }
    }

    private void Dispatch(JsonObject m)
    {
        var room = PhotonNetwork.room;
        var op = (string)m["op"];
        if (op == "welcome" || op == "joined" || op == "joinRandomFailed" || op == "createFailed" || op == "left"
            || op == "rpc" && room != null && (int)m["sender"] == PhotonNetwork.player.ID) _awaiting--;
        switch (op)
        {
            case "welcome":
                _offset = (double)m["time"] - UnityEngine.Time.realtimeSinceStartup;
                PhotonNetwork.connected = true;
                PhotonNetwork.Send("OnConnectedToMaster");
                break;
            case "joined":
                room = new Room
                {
                    Name = (string)m["room"], MaxPlayers = (byte)(int)m["max"], MasterClientId = (int)m["master"],
                    PropertiesListedInLobby = m["lobbyProps"].AsArray().Select(p => (string)p).ToArray()
                };
                room.SetOpenSilently((bool)m["open"]);
                room.Merge(Decode(m["props"].AsObject()));
                PhotonNetwork.player = new PhotonPlayer((int)m["actor"], PhotonNetwork.playerName, true);
                foreach (var p in m["players"].AsArray())
                    room.Players.Add((int)p["id"] == PhotonNetwork.player.ID ? PhotonNetwork.player : new PhotonPlayer((int)p["id"], (string)p["name"], false));
                PhotonNetwork.room = room;
                if ((bool)m["created"]) PhotonNetwork.Send("OnCreatedRoom");
                PhotonNetwork.Send("OnJoinedRoom");
                break;
            case "joinRandomFailed":
                PhotonNetwork.Send("OnPhotonRandomJoinFailed", (object)new object[] { (short)32760, "No match found" });
                break;
            case "createFailed":
                PhotonNetwork.Send("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with this name exists" });
                break;
            case "playerJoined":
                var joined = new PhotonPlayer((int)m["id"], (string)m["name"], false);
                room?.Players.Add(joined);
                PhotonNetwork.Send("OnPhotonPlayerConnected", joined);
                break;
            case "playerLeft":
                var left = PhotonPlayer.Find((int)m["id"]);
                if (left == null) break;
                room.Players.Remove(left);
                PhotonNetwork.Send("OnPhotonPlayerDisconnected", left);
                break;
            case "master":
                if (room == null) break;
                room.MasterClientId = (int)m["id"];
                PhotonNetwork.Send("OnMasterClientSwitched", PhotonPlayer.Find(room.MasterClientId));
                break;
            case "props":
                var changes = Decode(m["props"].AsObject());
                room?.Merge(changes);
                PhotonNetwork.Send("OnPhotonCustomRoomPropertiesChanged", changes);
                break;
            case "open":
                room?.SetOpenSilently((bool)m["open"]);
                break;
            case "rpc":
                // The message names no view, so the call goes to the PhotonView that Engine.Find
                // returns; PUN sends a view id with each RPC and runs it on that view.
                var view = Engine.Find<PhotonView>();
                if (view != null && room != null) PhotonNetwork.Invoke(view, (string)m["method"], m["args"].AsArray().Select(Decode).ToArray());
                break;
        }
    }

    /// <summary>The server is gone: PUN reports a failed connection, then the disconnect.</summary>
    private void Drop()
    {
        if (PhotonNetwork.Client != this) return;
        Close();
        PhotonNetwork.Send("OnConnectionFail", DisconnectCause.DisconnectByServer);
        PhotonNetwork.Send("OnDisconnectedFromPhoton");
    }

    private void Close()
    {
        PhotonNetwork.Client = null;
        PhotonNetwork.room = null;
        PhotonNetwork.connected = false;
        _socket.Close();
    }

    public void SetOpen(bool open) => Write(new JsonObject { ["op"] = "setOpen", ["open"] = open });

    public void SetProperties(Hashtable changes) => Write(new JsonObject { ["op"] = "setProps", ["props"] = Encode(changes) });

    public void Rpc(string method, PhotonTargets targets, object[] args)
    {
        var local = targets == PhotonTargets.All || targets == PhotonTargets.AllBuffered
                    || targets == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient;
        if (local) PhotonNetwork.Invoke(Engine.Find<PhotonView>(), method, args);
        if (targets == PhotonTargets.MasterClient && local) return;
        Write(new JsonObject { ["op"] = "rpc", ["method"] = method, ["target"] = targets.ToString(), ["args"] = new JsonArray(args.Select(Encode).ToArray()) },
            targets.ToString().Contains("ViaServer"));
    }

    public void JoinRandom(Hashtable filter, TypedLobby lobby) =>
        Write(new JsonObject { ["op"] = "joinRandom", ["name"] = PhotonNetwork.playerName, ["lobby"] = lobby.Name, ["filter"] = Encode(filter) }, true);

    public void Create(string name, RoomOptions options, TypedLobby lobby) => Write(new JsonObject
    {
        ["op"] = "create", ["name"] = PhotonNetwork.playerName, ["room"] = name, ["lobby"] = lobby.Name, ["max"] = (int)options.MaxPlayers, ["open"] = options.IsOpen,
        ["props"] = Encode(options.CustomRoomProperties ?? new Hashtable()),
        ["lobbyProps"] = new JsonArray((options.CustomRoomPropertiesForLobby ?? new string[0]).Select(p => (JsonNode)p).ToArray())
    }, true);

    public void Leave() => Write(new JsonObject { ["op"] = "leave" }, true);

    public void Disconnect()
    {
        if (PhotonNetwork.Client != this) return;
        Close();
        PhotonNetwork.Send("OnDisconnectedFromPhoton");
    }

    // ---- values keep their types on the wire: [tag, value] ----------------------------------

    private static JsonObject Encode(Hashtable table)
    {
        var result = new JsonObject();
        foreach (var p in table) result[p.Key.ToString()] = Encode(p.Value);
        return result;
    }

    /// <summary>
    /// Only strings, bools, numbers and enums (sent as int) cross the wire here, and anything else
    /// throws; PUN's serializer also carries arrays, hashtables, Vector3, Quaternion and
    /// PhotonPlayer.
    /// </summary>
    private static JsonNode Encode(object v) => v switch
    {
        null => null,
        string s => new JsonArray("s", s),
        bool b => new JsonArray("b", b),
        int i => new JsonArray("i", i),
        Enum e => new JsonArray("i", Convert.ToInt32(e)),
        byte y => new JsonArray("y", y),
        short h => new JsonArray("h", h),
        long l => new JsonArray("l", l),
        float f => new JsonArray("f", f),
        double d => new JsonArray("d", d),
        _ => throw new ArgumentException("Photon can't send a " + v.GetType().Name)
    };

    private static Hashtable Decode(JsonObject table)
    {
        var result = new Hashtable();
        foreach (var p in table) result[p.Key] = Decode(p.Value);
        return result;
    }

    private static object Decode(JsonNode n) => n == null ? null : (string)n[0] switch
    {
        "s" => (string)n[1],
        "b" => (bool)n[1],
        "i" => (int)n[1],
        "y" => (byte)n[1],
        "h" => (short)n[1],
        "l" => (long)n[1],
        "f" => (float)n[1],
        _ => (double)n[1]
    };
}
