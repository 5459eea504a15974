/*
 * Acts as an extra player in online tests by exchanging newline-terminated JSON messages over a
 * TCP connection to a local port. The constructor sends hello and blocks until welcome arrives.
 * Send writes each later message as one line, and Await keeps reading while the game engine
 * advances frames. Read turns incoming bytes into whole lines, keeps any partial line for the next
 * call, and appends each parsed message to Received, which Rpcs filters later. JoinOrCreate must
 * run before EnterWithBall, because it sets the Actor number that the slot property and the
 * CreatePlayer call carry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>A second player for the online tests, speaking the server stand-in's protocol by hand.</summary>
public class WireClient : IDisposable
{
    private readonly TcpClient _socket;
    /// <summary>
    /// A stateful decoder plus pending text let a multi-byte character or a line split across two
    /// socket reads be completed on a later read.
    /// </summary>
    private readonly System.Text.StringBuilder _pending = new System.Text.StringBuilder();
    private readonly System.Text.Decoder _decoder = System.Text.Encoding.UTF8.GetDecoder();
    private readonly StreamWriter _writer;
    public readonly List<JsonObject> Received = new List<JsonObject>();
    public int Actor;
    private readonly string _name;

    public WireClient(int port, string name)
    {
        _socket = new TcpClient("127.0.0.1", port);
        // AutoFlush and a bare newline make each WriteLine go out at once as exactly one protocol
        // line.
        _writer = new StreamWriter(_socket.GetStream()) { AutoFlush = true, NewLine = "\n" };
        _name = name;
        Send(new JsonObject { ["op"] = "hello", ["name"] = name });
        Await("welcome");
    }

    /// <summary>Sends and gives the server a moment to pass it on, since fast frames outrun the network.</summary>
    public void Send(JsonObject message)
    {
        _writer.WriteLine(message.ToJsonString());
        System.Threading.Thread.Sleep(50);
    }

    /// <summary>Reads messages until one with this op arrives, running the game's frames meanwhile.</summary>
    public JsonObject Await(string op, Func<JsonObject, bool> match = null, float gameSeconds = 30)
    {
        JsonObject found = null;
        // Only each fresh Read batch is checked, so a match that came in an earlier batch stays in
        // Received but is not found; if no match turns up, this throws TimeoutException.
        Engine.RunUntil(() => (found = Read().FirstOrDefault(m => (string)m["op"] == op && (match == null || match(m)))) != null, gameSeconds);
        return found ?? throw new TimeoutException("no " + op);
    }

    public IEnumerable<JsonObject> Read()
    {
        var buffer = new byte[65536];
        // Waits up to 20 ms (20000 microseconds) for data when none is buffered.
        if (_socket.Available == 0) _socket.Client.Poll(20000, SelectMode.SelectRead);
        while (_socket.Available > 0)
        {
            var n = _socket.GetStream().Read(buffer, 0, buffer.Length);
            var chars = new char[_decoder.GetCharCount(buffer, 0, n)];
            _decoder.GetChars(buffer, 0, n, chars, 0);
            _pending.Append(chars);
        }
        var fresh = new List<JsonObject>();
        var text = _pending.ToString();
        // Only text up to the last newline is parsed; for example, from a\nb\npar it parses a and
        // b and keeps par in _pending.
        var end = text.LastIndexOf('\n');
        if (end < 0) return fresh;
        _pending.Remove(0, end + 1);
        foreach (var line in text.Substring(0, end).Split('\n')) fresh.Add(JsonNode.Parse(line).AsObject());
        Received.AddRange(fresh);
        return fresh;
    }

    public void JoinOrCreate(string lobby, int seed, bool create)
    {
        // Room properties are typed pairs, a type tag then a value, and league is listed for the
        // lobby so joinRandom's filter on league D can match it.
        var props = new JsonObject { ["RS"] = new JsonArray("i", seed), ["mode"] = new JsonArray("s", lobby), ["league"] = new JsonArray("s", "D") };
        Send(create
            ? new JsonObject { ["op"] = "create", ["name"] = _name, ["lobby"] = lobby, ["max"] = 4, ["open"] = true, ["props"] = props, ["lobbyProps"] = new JsonArray("league") }
            : new JsonObject { ["op"] = "joinRandom", ["name"] = _name, ["lobby"] = lobby, ["filter"] = new JsonObject { ["league"] = new JsonArray("s", "D") } });
        // The joined reply's actor number is kept for later props and RPCs, and the pause and Read
        // afterwards collect what followed into Received.
        Actor = (int)Await("joined")["actor"];
        System.Threading.Thread.Sleep(50);
        Read();
    }

    /// <summary>Takes a slot and makes its ball, as the game's OnJoinedGameRoom does.</summary>
    public void EnterWithBall(int slot)
    {
        // The property key is SL plus the slot number and holds this client's actor as an int
        // pair.
        Send(new JsonObject { ["op"] = "setProps", ["props"] = new JsonObject { ["SL" + slot] = new JsonArray("i", Actor) } });
        Rpc("CreatePlayer", "AllBuffered", Actor, false, slot, 0, 0, 0, 0, 0, 0, 0, 0);
    }

    /// <summary>
    /// Each argument becomes a typed pair, b for a bool and i otherwise, so any argument that is
    /// not a bool must be an int or the cast throws.
    /// </summary>
    public void Rpc(string method, string target, params object[] args) => Send(new JsonObject
    {
        ["op"] = "rpc", ["method"] = method, ["target"] = target,
        ["args"] = new JsonArray(args.Select(a => (JsonNode)(a is bool b ? new JsonArray("b", b) : new JsonArray("i", (int)a))).ToArray())
    });

    /// <summary>
    /// Searches everything read so far, not just the latest batch.
    /// </summary>
    public IEnumerable<JsonObject> Rpcs(string method) => Received.Where(m => (string)m["op"] == "rpc" && (string)m["method"] == method);

    public void Dispose()
    {
        _socket.Close();
        System.Threading.Thread.Sleep(200);
    }
}
