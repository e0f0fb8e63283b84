// The start: a stand-in for the Unity player. It registers the game's scenes (built in code), boots the
// first one and then runs frames on typed text commands (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = new EngineOptions { DataPath = "./save" };
        TextReader input = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": options.DataPath = args[++i]; break;
                case "--seed": options.Seed = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--input": input = new StreamReader(args[++i]); break;
                case "--waves": Waves.Loaded = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return 2;
            }
        }
        Directory.CreateDirectory(options.DataPath);
        Player.Boot(options);
        string line;
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            try { if (!Player.Command(line)) break; }
            catch (Exception e) { Console.WriteLine($"! {e.GetType().Name}: {e.Message}"); }
        }
        if (Engine.QuitRequested) Console.WriteLine("== application quit ==");
        return 0;
    }
}

/// <summary>Boots the player and carries out one text command at a time.</summary>
public static class Player
{
    public static void Boot(EngineOptions options)
    {
        options.GameAssemblies.Add(typeof(GameBoot).Assembly);
        options.Resolutions.AddRange(Scenes.Resolutions);
        Scenes.RegisterAll();
        Engine.Start(options);
        SceneRegistry.LoadFirst(Scenes.Boot);
    }

    /// <summary>Runs one command; false ends the session.</summary>
    public static bool Command(string line)
    {
        string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        switch (w[0].ToLowerInvariant())
        {
            case "wait": Engine.Run(Seconds(w, 1)); break;
            case "press": Press(w[1]); break;
            case "hold":
                InputFeed.SetKey(w[1], true);
                Engine.Run(Seconds(w, 2));
                InputFeed.SetKey(w[1], false);
                Engine.Frame();
                break;
            case "screen": Console.Write(ScreenDump.Text()); break;
            case "world": Console.Write(WorldDump.Text()); break;
            case "pad": Pad(w); break;
            case "quit": return false;
            default: Console.WriteLine($"! unknown command: {w[0]}"); break;
        }
        return !Engine.QuitRequested;
    }

    static float Seconds(string[] w, int i) =>
        w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : throw new ArgumentException("seconds missing");

    /// <summary>A key down for one frame, then up for one frame so the release is seen too.</summary>
    static void Press(string key)
    {
        InputFeed.SetKey(key, true);
        Engine.Frame();
        InputFeed.SetKey(key, false);
        Engine.Frame();
    }

    /// <summary>pad connect [xbox|dualshock|switch] | pad disconnect | pad press B | pad hold B S | pad stick X Y | pad rstick X Y</summary>
    static void Pad(string[] w)
    {
        switch (w[1].ToLowerInvariant())
        {
            case "connect": InputFeed.ConnectPad(w.Length > 2 ? w[2] : "xbox"); Engine.Frame(); break;
            case "disconnect": InputFeed.ConnectPad(null); Engine.Frame(); break;
            case "press":
                InputFeed.SetPadButton(w[2], true);
                Engine.Frame();
                InputFeed.SetPadButton(w[2], false);
                Engine.Frame();
                break;
            case "hold":
                InputFeed.SetPadButton(w[2], true);
                Engine.Run(Seconds(w, 3));
                InputFeed.SetPadButton(w[2], false);
                Engine.Frame();
                break;
            case "stick":
            case "rstick":
                InputFeed.SetPadStick(w[1] == "stick" ? "left" : "right",
                    float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture));
                Engine.Frame();
                break;
            default: Console.WriteLine($"! unknown pad command: {w[1]}"); break;
        }
    }
}
