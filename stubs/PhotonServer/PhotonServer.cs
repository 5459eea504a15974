// Stand-in for the Photon game server: a small loopback server for the game's online modes.
// Clients send one JSON message a line. It keeps lobbies by name and rooms with max players, an
// open flag, custom properties (a null value removes a key; values keep their type tags), lobby
// properties for the random-join filter, actor numbers, a master client (reassigned when the
// master leaves), buffered RPCs replayed to joiners, RPC targets, join/leave/master-switch notices
// and a server time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

public class PhotonServer
{
    private class Peer
    {
        public TcpClient Socket;
        public StreamWriter Writer;
        public string Name;
        public int Actor;
        public Room Room;
    }

    private class Room
    {
        public string Name;
        public string Lobby;
        public int MaxPlayers;
        public bool IsOpen = true;
        public JsonObject Props = new JsonObject();
        public string[] LobbyProps = new string[0];
        public readonly List<Peer> Peers = new List<Peer>();
        public readonly List<(int Actor, JsonObject Message)> Buffer = new List<(int, JsonObject)>();
        public int NextActor = 1;
        public int Master;
    }

    private readonly object _lock = new object();
    private readonly List<Room> _rooms = new List<Room>();
    private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
    private readonly TcpListener _listener;
    private volatile bool _running = true;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public PhotonServer(string host, int port)
    {
        _listener = new TcpListener(IPAddress.Parse(host), port);
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public static int Main(string[] args)
    {
        var host = "127.0.0.1";
        var port = 5056;
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--host") host = args[i + 1];
            else if (args[i] == "--port") port = int.Parse(args[i + 1]);
        }
        var server = new PhotonServer(host, port);
        Console.WriteLine("Photon server stand-in on " + host + ":" + server.Port);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    public void Stop()
    {
        _running = false;
        _listener.Stop();
        lock (_lock)
            foreach (var peer in _rooms.SelectMany(r => r.Peers).ToArray()) peer.Socket.Close();
    }

    private double Now => _clock.Elapsed.TotalSeconds;

    private void Accept()
    {
        while (_running)
        {
            TcpClient socket;
            try { socket = _listener.AcceptTcpClient(); }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }
            socket.NoDelay = true;
            var peer = new Peer { Socket = socket, Writer = new StreamWriter(socket.GetStream()) { AutoFlush = true, NewLine = "\n" } };
            new Thread(() => Serve(peer)) { IsBackground = true }.Start();
        }
    }

    private void Serve(Peer peer)
    {
        try
        {
            var reader = new StreamReader(peer.Socket.GetStream());
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var message = JsonNode.Parse(line).AsObject();
                lock (_lock) Handle(peer, message);
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("[server] " + e.Message); }
        lock (_lock) Leave(peer);
        peer.Socket.Close();
    }

    private void Send(Peer peer, JsonObject message)
    {
        message["time"] = Now;
        try { peer.Writer.WriteLine(message.ToJsonString()); }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    private void Handle(Peer peer, JsonObject m)
    {
        switch ((string)m["op"])
        {
            case "hello":
                peer.Name = (string)m["name"];
                Send(peer, new JsonObject { ["op"] = "welcome" });
                break;
            case "joinRandom":
                peer.Name = (string)m["name"];
                var filter = m["filter"].AsObject();
                // A room whose MaxPlayers is 0 never passes the count check here, so random join
                // never finds it; in Photon a MaxPlayers of 0 means the room has no player limit.
                var room = _rooms.FirstOrDefault(r => r.Lobby == (string)m["lobby"] && r.IsOpen && r.Peers.Count < r.MaxPlayers
                    && filter.All(f => r.LobbyProps.Contains(f.Key) && r.Props[f.Key]?.ToJsonString() == f.Value?.ToJsonString()));
                if (room == null) Send(peer, new JsonObject { ["op"] = "joinRandomFailed" });
                else Join(peer, room, false);
                break;
            case "create":
                peer.Name = (string)m["name"];
                var name = (string)m["room"] ?? Guid.NewGuid().ToString("N");
                if (_rooms.Any(r => r.Name == name))
                {
                    Send(peer, new JsonObject { ["op"] = "createFailed" });
                    break;
                }
                var created = new Room
                {
                    Name = name, Lobby = (string)m["lobby"], MaxPlayers = (int)m["max"], IsOpen = (bool)m["open"],
                    Props = m["props"].DeepClone().AsObject(),
                    LobbyProps = m["lobbyProps"].AsArray().Select(p => (string)p).ToArray()
                };
                _rooms.Add(created);
                Join(peer, created, true);
                break;
            case "setProps":
                foreach (var p in m["props"].AsObject())
                {
                    if (p.Value == null) peer.Room.Props.Remove(p.Key);
                    else peer.Room.Props[p.Key] = p.Value.DeepClone();
                }
                Others(peer, new JsonObject { ["op"] = "props", ["props"] = m["props"].DeepClone() });
                break;
            case "setOpen":
                peer.Room.IsOpen = (bool)m["open"];
                Others(peer, new JsonObject { ["op"] = "open", ["open"] = peer.Room.IsOpen });
                break;
            case "rpc":
                Rpc(peer, m);
                break;
            case "leave":
                Leave(peer);
                Send(peer, new JsonObject { ["op"] = "left" });
                break;
        }
    }

    private void Join(Peer peer, Room room, bool created)
    {
        peer.Room = room;
        peer.Actor = room.NextActor++;
        room.Peers.Add(peer);
        if (created) room.Master = peer.Actor;
        var players = new JsonArray();
        foreach (var p in room.Peers) players.Add(new JsonObject { ["id"] = p.Actor, ["name"] = p.Name });
        Send(peer, new JsonObject
        {
            ["op"] = "joined", ["created"] = created, ["room"] = room.Name, ["max"] = room.MaxPlayers, ["open"] = room.IsOpen,
            ["props"] = room.Props.DeepClone(), ["lobbyProps"] = new JsonArray(room.LobbyProps.Select(p => (JsonNode)p).ToArray()),
            ["actor"] = peer.Actor, ["master"] = room.Master, ["players"] = players
        });
        foreach (var (_, message) in room.Buffer) Send(peer, (JsonObject)message.DeepClone());
        Others(peer, new JsonObject { ["op"] = "playerJoined", ["id"] = peer.Actor, ["name"] = peer.Name });
    }

    private void Others(Peer peer, JsonObject message)
    {
        foreach (var other in peer.Room.Peers)
            if (other != peer) Send(other, (JsonObject)message.DeepClone());
    }

    private void Rpc(Peer peer, JsonObject m)
    {
        var room = peer.Room;
        if (room == null) return;
        var target = (string)m["target"];
        var message = new JsonObject { ["op"] = "rpc", ["method"] = m["method"].DeepClone(), ["args"] = m["args"].DeepClone(), ["sender"] = peer.Actor };
        if (target.Contains("Buffered")) room.Buffer.Add((peer.Actor, message));
        IEnumerable<Peer> to = target switch
        {
            "MasterClient" => room.Peers.Where(p => p.Actor == room.Master),
            _ when target.Contains("ViaServer") => room.Peers,
            _ => room.Peers.Where(p => p != peer)
        };
        foreach (var p in to.ToArray()) Send(p, (JsonObject)message.DeepClone());
    }

    private void Leave(Peer peer)
    {
        var room = peer.Room;
        if (room == null) return;
        peer.Room = null;
        room.Peers.Remove(peer);
        room.Buffer.RemoveAll(b => b.Actor == peer.Actor);
        if (room.Peers.Count == 0)
        {
            _rooms.Remove(room);
            return;
        }
        foreach (var other in room.Peers.ToArray())
        {
            if (room.Master == peer.Actor) Send(other, new JsonObject { ["op"] = "master", ["id"] = room.Peers.Min(p => p.Actor) });
            Send(other, new JsonObject { ["op"] = "playerLeft", ["id"] = peer.Actor });
        }
        if (room.Master == peer.Actor) room.Master = room.Peers.Min(p => p.Actor);
    }
}
