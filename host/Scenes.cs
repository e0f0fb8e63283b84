// The scenes the game loads by name, each built in code by its builder.
using System.Linq;
using StandIn;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The boot scene: build index 0, never named by the game's code.</summary>
    public const string Boot = "Boot";

    /// <summary>The monitor's modes that Screen.resolutions reports, smallest first: four sizes at 144 and at 60 Hz;
    /// the last, 2560 x 1440 at 60 Hz, is its current mode.</summary>
    public static readonly Resolution[] Resolutions =
        new[] { (1280, 720), (1600, 900), (1920, 1080), (2560, 1440) }
            .SelectMany(size => new[] { 144, 60 }.Select(hz => new Resolution { width = size.Item1, height = size.Item2, refreshRate = hz }))
            .ToArray();

    public static void RegisterAll()
    {
        SceneRegistry.Register(Boot, BootScene.Build);
        SceneRegistry.Register("SteamPlatform", SteamPlatformScene.Build);
        SceneRegistry.Register("Menu", MenuScene.Build);
        SceneRegistry.Register("Game", GameScene.Build);
    }
}
