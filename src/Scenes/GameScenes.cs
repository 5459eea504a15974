/*
 * The start: registers with the engine what the scene files MainScreen and Game would hold.
 */
using UnityEngine;

public static class GameScenes
{
    public static void Register()
    {
        Engine.RegisterScene("MainScreen", MainScreenScene.Build);
        Engine.RegisterScene("Game", GameScene.Build);
    }
}
