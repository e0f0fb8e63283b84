// A run's jobs played through the real scenes: the run starts, the ship follows keys and pad, enemies come and hit it,
// the gun kills and the loot and pickups are collected. The test reads `world` after each step and steers the ship
// like a player looking at the screen.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static PlayerSession;

public class RunTests
{
    [Fact]
    public void ARunStartsTheShipFollowsKeysAndPadAndEnemiesCome()
    {
        using var run = new LiveRun(waves: 20);
        string start = run.Send(StartRun);
        string screen = run.Screen();
        Assert.Contains("scenes: Boot, SteamPlatform, Game*", screen);
        Assert.Matches("text Time: \"19:5[0-9]\"", screen);
        Assert.Equal(3, Regex.Matches(screen, "image Pip:").Count);
        Assert.Contains("wave 1/20", start);
        Assert.True(LiveRun.Count(start, "enemies") > 0);
        var (x0, z0) = LiveRun.Position(start, "player");

        var right = run.Send("hold d 1");
        Assert.InRange(LiveRun.Position(right, "player").x - x0, 6f, 11f);   // 10 units/s after a quarter second of acceleration
        var up = run.Send("hold upArrow 1");
        Assert.InRange(LiveRun.Position(up, "player").z - z0, 6f, 11f);
        var wall = run.Send("hold d 6");
        Assert.InRange(LiveRun.Position(wall, "player").x, 48f, 50f);         // the arena's wall at x = 50 stops it
        run.Send("pad connect", "pad stick -1 0", "wait 1", "pad stick 0 0");
        Assert.True(LiveRun.Position(run.Send("wait 0.5"), "player").x < 42f);

        Assert.Matches("text Time: \"19:[0-4][0-9]\"", run.Screen()); // the countdown ran on
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void TouchingAnEnemyCostsAPip()
    {
        // The gun kills most enemies before they touch the ship: three waves leave time for the hit.
        using var run = new LiveRun(waves: 3);
        run.Send(StartRun);
        string world = run.SteerTo(w => LiveRun.Nearest(w, "enemy"), LiveRun.Hurt);
        Assert.Equal(LiveRun.Health(world), Regex.Matches(run.Screen(), "image Pip:").Count);
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void TheGunKillsAndTheLootIsCollected()
    {
        using var run = new LiveRun();
        run.Send(StartRun);
        string world = run.Send("wait 4");
        Assert.Matches("kills AutoAim=[1-9]", world);              // counted for the gun that shot them
        Assert.True(LiveRun.Count(world, "loot") > 0);
        Assert.True(LiveRun.Count(world, "fragments") > 0);         // debris of the ships on screen
        world = run.SteerTo(w => LiveRun.Nearest(w, "loot"), w => Regex.IsMatch(w, "xp [1-9]") && Regex.IsMatch(w, "credits [1-9]"));
        run.Send("wait 0.1");                                       // the XP bar eases toward its share
        string screen = run.Screen();
        Assert.Matches("image XPBar: XPBar fill=0\\.(?!00)\\d\\d", screen);
        Assert.Matches("text Credits: \"Credits [1-9]", screen);
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void AHealthPickupAddsAPip()
    {
        using var run = new LiveRun();
        run.Send(StartRun);
        int before = 0;
        string world = run.SteerTo(w => LiveRun.Pickup(w, "GainHealth"), w =>
        {
            int health = LiveRun.Health(w);
            bool taken = health > before && before > 0;
            before = health;
            return taken;
        });
        Assert.Equal(LiveRun.Health(world), Regex.Matches(run.Screen(), "image Pip:").Count);
        Assert.DoesNotContain("Exception", run.Output);
    }
}

/// <summary>The player program in its own process, driven one step at a time: each step ends with `world`
/// (or `screen`) and returns that block. The run has the test aid `--waves N` (one by default): won or lost, it ends
/// within N minutes, so a test that steers until something happens ends with the run at the latest.</summary>
public sealed class LiveRun : IDisposable
{
    readonly Process _process;
    readonly PlayerSession _folder = new PlayerSession();
    readonly StringBuilder _output = new StringBuilder();

    public string DataDir => _folder.DataDir;

    public string Output => _output.ToString();

    /// <summary>The screen SteerTo read last (with takeCards false).</summary>
    public string LastScreen { get; private set; } = "";

    /// <summary>`profile` fills a profile saved before the player starts.</summary>
    public LiveRun(Action<PlayerProfile.ProfileData> profile = null, int waves = 1)
    {
        if (profile != null) WriteProfile(DataDir, profile);
        _process = Process.Start(StartInfo(DataDir, $"--waves {waves}"));
    }

    /// <summary>A run on `ship`, picked in the ship menu (RIGHT moves along the slots) of a saved profile where every
    /// ship is unlocked.</summary>
    public static LiveRun OnShip(SubShipType ship, Action<PlayerProfile.ProfileData> profile = null, int waves = 1)
    {
        var run = new LiveRun(data =>
        {
            AllShips(data);
            profile?.Invoke(data);
        }, waves);
        run.Send(StartRunOn(ship));
        return run;
    }

    public string Send(params string[] commands) => Block("world", commands);

    public string Screen(params string[] commands) => Block("screen", commands);

    string Block(string kind, params string[] commands)
    {
        foreach (var c in commands) _process.StandardInput.WriteLine(c);
        _process.StandardInput.WriteLine(kind);
        _process.StandardInput.Flush();
        var block = new StringBuilder();
        for (string line; (line = _process.StandardOutput.ReadLine()) != null;)
        {
            _output.AppendLine(line);
            if (line.StartsWith($"== {kind} ") || block.Length > 0) block.AppendLine(line);
            if (block.Length > 0 && line == "== end ==") return block.ToString();
        }
        throw new InvalidOperationException("the player ended:\n" + Output);
    }

    /// <summary>The run is over: the ship is dead, or every wave is behind it (the victory follows).</summary>
    public static bool Ended(string world) => Health(world) == 0 || Number(world, "wave (\\d+)/") > Number(world, "wave \\d+/(\\d+)");

    /// <summary>Flies toward target (re-read every step) until done, or until the run ends. SPACE takes any upgrade
    /// card that comes up; with takeCards false it is pressed only while the upgrade screen shows (so another screen
    /// waiting for A stays up).</summary>
    public string SteerTo(Func<string, (float x, float z)?> target, Func<string, bool> done, bool takeCards = true)
    {
        string world = Send("wait 0.1");
        bool reached;
        for (int i = 0; !(reached = done(world)) && !Ended(world); i++)
        {
            Assert.True(i < 5000, "the run does not go on:\n" + world);
            string space = takeCards || (LastScreen = Screen()).Contains("text Header: \"Upgrade\"") ? "press space" : "wait 0.02";
            var to = target(world);
            if (to == null) { world = Send(space, "wait 0.3"); continue; }
            var (x, z) = Position(world, "player");
            float dx = to.Value.x - x, dz = to.Value.z - z;
            string key = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? "d" : "a") : (dz > 0 ? "w" : "s");
            float seconds = Math.Clamp(Math.Max(Math.Abs(dx), Math.Abs(dz)) / 10f, 0.05f, 0.4f);
            world = Send(space, string.Create(CultureInfo.InvariantCulture, $"hold {key} {seconds:0.00}"));
        }
        Assert.True(reached, "the run ended first:\n" + world);
        return world;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The number in the pattern's first group.</summary>
    public static int Number(string text, string pattern) => int.Parse(Regex.Match(text, pattern, RegexOptions.Multiline).Groups[1].Value);

    public static int Count(string world, string what) => Number(world, $"^{what} (\\d+)");

    public static int Health(string world) => Number(world, "health (\\d+)/");

    /// <summary>Health below its maximum (a health pickup may have raised the maximum).</summary>
    public static bool Hurt(string world) => Health(world) < Number(world, "health \\d+/(\\d+)");

    /// <summary>The game's clock (`world` prints the scaled time, which stands still while the run is paused).</summary>
    public static float Time(string world) => F(Regex.Match(world, "t=([\\d.]+)s").Groups[1].Value);

    /// <summary>The kills counted for a weapon (marked * when mutated); -1 when it has none yet.</summary>
    public static int Kills(string world, string weapon) =>
        Regex.Match(world, $"kills.* {weapon}\\*?=(\\d+)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : -1;

    public static (float x, float z) Position(string world, string line)
    {
        var m = Regex.Match(world, $"^{line} (\\S+) \\S+ (\\S+)", RegexOptions.Multiline);
        return (F(m.Groups[1].Value), F(m.Groups[2].Value));
    }

    public static (float x, float z)? Nearest(string world, string what) =>
        world.Contains("nearest " + what + " ") ? Position(world, "nearest " + what) : null;

    public static (float x, float z)? Pickup(string world, string type)
    {
        var m = Regex.Match(world, type + "\\((\\S+),(\\S+)\\)");
        return m.Success ? (F(m.Groups[1].Value), F(m.Groups[2].Value)) : null;
    }

    /// <summary>Away from an enemy closer than 5 units (inside the arena), else to where `to` says (null: stay).</summary>
    public static Func<string, (float x, float z)?> Dodging(Func<string, (float x, float z)?> to) => w =>
    {
        var (x, z) = Position(w, "player");
        if (Nearest(w, "enemy") is { } e && Math.Abs(e.x - x) + Math.Abs(e.z - z) < 5)
            return (Math.Clamp(2 * x - e.x, -45f, 45f), Math.Clamp(2 * z - e.z, -45f, 45f));
        return to(w);
    };

    public static readonly Func<string, (float x, float z)?> Collecting = Dodging(w => Nearest(w, "loot"));

    public void Dispose()
    {
        try { _process.StandardInput.WriteLine("quit"); _process.StandardInput.Close(); if (!_process.WaitForExit(10_000)) _process.Kill(true); }
        catch (InvalidOperationException) { }
        _process.Dispose();
        _folder.Dispose();
    }
}
