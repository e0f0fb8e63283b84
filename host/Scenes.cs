// The scenes the game loads by name, each built in code by its builder.
using StandIn;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The boot scene: build index 0, never named by the game's code.</summary>
    public const string Boot = "Boot";

    /// <summary>The monitor's modes that Screen.resolutions reports (a short plain list).</summary>
    public static readonly Resolution[] Resolutions =
    {
        new Resolution { width = 1280, height = 720, refreshRate = 60 },
        new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        new Resolution { width = 1920, height = 1080, refreshRate = 144 },
        new Resolution { width = 2560, height = 1440, refreshRate = 60 },
    };

    public static void RegisterAll()
    {
        SceneRegistry.Register(Boot, BootScene.Build);
        SceneRegistry.Register("SteamPlatform", SteamPlatformScene.Build);
        SceneRegistry.Register("Menu", MenuScene.Build);
        SceneRegistry.Register("Game", GameScene.Build);
    }
}
