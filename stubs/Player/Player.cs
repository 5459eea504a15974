// The headless player: the host program's part that Unity would play. It loads MainScreen, runs
// frames (in real time, or with --fast only inside `wait`) and takes a user's commands, one a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main turns its flags into Application and PhotonNetwork settings, then runs Start and Run. In
/// real-time mode a background thread feeds input lines into a blocking queue while the loop runs
/// one Engine.Frame per pass and sleeps until the stopwatch reaches frame count times 1000/60
/// milliseconds. A `wait` there only stores a frame count in _waitFrames, which Run turns into a
/// frame number before which no further line is taken. Drag, swipe and double tap queue Stroke's
/// per-frame touch arrays, and Engine takes one array each frame.
/// </summary>
public class Player
{
    private readonly bool _fast;

    public Player(bool fast)
    {
        _fast = fast;
    }

    public static int Main(string[] args)
    {
        var fast = false;
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--fast": fast = true; break;
                case "--data": Application.persistentDataPath = args[++i]; break;
                case "--version": Application.version = args[++i]; break;
                case "--photon": PhotonNetwork.ServerAddress = args[++i]; break;
                default:
                    Console.Error.WriteLine("usage: Player [--data DIR] [--fast] [--version V] [--photon HOST:PORT]");
                    return 2;
            }
        }
        var player = new Player(fast);
        player.Start();
        return player.Run(Console.In);
    }

    /// <summary>Registers the scenes and loads MainScreen, as the host does at launch.</summary>
    public void Start()
    {
        Engine.Reset();
        GameScenes.Register();
        Engine.LoadScene("MainScreen");
    }

    /// <summary>Reads commands until the input ends or `quit`.</summary>
    public int Run(TextReader input)
    {
        if (_fast)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Execute(line)) break;
            return 0;
        }

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        long frames = 0;
        var waitUntil = 0L;
        while (true)
        {
            if (frames >= waitUntil)
            {
                while (lines.TryTake(out var line))
                {
                    if (!Execute(line)) return 0;
                    if (_waitFrames > 0)
                    {
                        waitUntil = frames + _waitFrames;
                        _waitFrames = 0;
                        break;
                    }
                }
                if (lines.IsCompleted && frames >= waitUntil) return 0;
            }
            Engine.Frame();
            frames++;
            var ahead = frames * 1000 / 60 - clock.ElapsedMilliseconds;
            if (ahead > 0) Thread.Sleep((int)ahead);
        }
    }

    private long _waitFrames;

    /// <summary>Runs one command; false on quit. What the game throws is printed, as the engine does.</summary>
    public bool Execute(string line)
    {
        try { return Command(line); }
        catch (Exception e)
        {
            Engine.Report(e);
            return true;
        }
    }

    private bool Command(string line)
    {
        var hash = line.IndexOf('#');
        if (hash >= 0) line = line.Substring(0, hash);
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        var arg = parts.Length > 1 ? parts[1] : null;
        switch (parts[0])
        {
            case "wait":
                var frames = (long)Math.Ceiling(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) * 60 - 0.001);
                if (_fast) for (var i = 0; i < frames; i++) Engine.Frame();
                else _waitFrames = frames;
                break;
            case "tap":
                var refused = Engine.Tap(arg);
                if (refused != null) Engine.Print("[player] " + refused);
                break;
            case "click":
                if (!Engine.Click(arg)) Engine.Print("[player] no active object " + arg);
                break;
            case "type":
                var field = Engine.FindAll<InputField>().FirstOrDefault(f => f.name == arg);
                if (field == null)
                {
                    Engine.Print("[player] no active field " + arg);
                    break;
                }
                field.text = parts.Length > 2 ? parts[2] : "";
                field.onEndEdit.Invoke(field.text);
                break;
            case "drag":
                Engine.QueueTouches(Stroke(new Vector2(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture), 0)));
                break;
            case "swipe":
                Engine.QueueTouches(Stroke(new Vector2(0, arg == "up" ? 300 : -300)));
                break;
            case "doubletap":
                Engine.QueueTouches(Stroke(Vector2.zero).Concat(Stroke(Vector2.zero)));
                break;
            case "back":
                Engine.PressKey(KeyCode.Escape);
                break;
            case "net":
                Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "focus":
                Engine.Focus(arg != "off");
                break;
            case "show":
                Engine.Print(arg == null ? Engine.Show() : Engine.Show(arg));
                break;
            case "quit":
                return false;
            default:
                Engine.Print("[player] unknown command " + parts[0]);
                break;
        }
        return true;
    }

    /// <summary>A finger down, moved by the offset over six frames, and up.</summary>
    private static IEnumerable<Touch[]> Stroke(Vector2 offset)
    {
        var start = new Vector2(540, 960);
        var pos = start;
        yield return new[] { new Touch { position = pos, phase = TouchPhase.Began } };
        const int steps = 6;
        for (var i = 0; i < steps; i++)
        {
            var delta = offset * (1f / steps);
            pos += delta;
            yield return new[] { new Touch { position = pos, deltaPosition = delta, phase = TouchPhase.Moved } };
        }
        yield return new[] { new Touch { position = pos, phase = TouchPhase.Ended } };
    }
}
