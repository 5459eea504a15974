using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the headless player on a script, as a user would with --fast, and returns what it printed.</summary>
public static class Play
{
    public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    public static string Run(string script, string data = null, string version = "1.0.0")
    {
        Application.persistentDataPath = data ?? NewDataFolder();
        Application.version = version;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        var output = new StringWriter();
        Engine.Out = output;
        try
        {
            var player = new Player(true);
            player.Start();
            player.Run(new StringReader(script));
        }
        finally
        {
            Engine.Out = Console.Out;
        }
        return output.ToString();
    }

    /// <summary>Runs more commands in the same session, after Run.</summary>
    public static string More(string script)
    {
        var output = new StringWriter();
        Engine.Out = output;
        try { new Player(true).Run(new StringReader(script)); }
        finally { Engine.Out = Console.Out; }
        return output.ToString();
    }

    public static PlayerManager PlayerManager => GameManager.Instance.PlayerManager;

    public static GameSceneController Game => SceneController.Instance as GameSceneController;

    /// <summary>The running game's data, which GameSceneController keeps private.</summary>
    public static GameData GameData => (GameData)typeof(GameSceneController)
        .GetField("_gameData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Game);
}
