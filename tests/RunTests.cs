// A run's jobs (issues 9 and 10) played through the real scenes: the test reads `world` after each step and steers the
// ship like a player looking at the screen.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static PlayerSession;

public class RunTests
{
    [Fact]
    public void ARunStartsTheShipFollowsKeysAndPadAndEnemiesCome()
    {
        using var run = new LiveRun();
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
        using var run = new LiveRun();
        run.Send(StartRun);
        // A health pickup on the way may raise the maximum: a hit is health below it.
        string world = run.SteerTo(w => LiveRun.Nearest(w, "enemy"), w => Regex.Match(w, "health (\\d+)/(\\d+)") is var m
            && int.Parse(m.Groups[1].Value) < int.Parse(m.Groups[2].Value));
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
        Assert.DoesNotContain("GainHealth(", world);                // taken: its health went on the HUD
        Assert.Equal(LiveRun.Health(world), Regex.Matches(run.Screen(), "image Pip:").Count);
        Assert.DoesNotContain("Exception", run.Output);
    }
}

/// <summary>The player program in its own process, driven one step at a time: each step ends with `world`
/// (or `screen`) and returns that block.</summary>
public sealed class LiveRun : IDisposable
{
    readonly Process _process;
    readonly string _data = Path.Combine(Path.GetTempPath(), "gs-run-" + Guid.NewGuid().ToString("N"));
    readonly StringBuilder _output = new StringBuilder();

    public string Output => _output.ToString();

    /// <summary>The screen SteerTo read last (with takeCards false).</summary>
    public string LastScreen { get; private set; } = "";

    /// <summary>`prepare` gets the data folder before the player starts (e.g. to write a profile there); `args` are more
    /// options for the player (e.g. the test aid `--waves N`).</summary>
    public LiveRun(Action<string> prepare = null, string args = "")
    {
        Directory.CreateDirectory(_data);
        prepare?.Invoke(_data);
        string host = typeof(Player).Assembly.Location;
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{_data}\" {args}")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(host),
        });
    }

    public string Send(params string[] commands) => Block("world", commands);

    public string Screen() => Block("screen");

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

    /// <summary>Flies toward target (re-read every step) until done. SPACE takes any upgrade card that comes up; with
    /// takeCards false it is pressed only while the upgrade screen shows (so another screen waiting for A stays up).</summary>
    public string SteerTo(Func<string, (float x, float z)?> target, Func<string, bool> done, int steps = 150, bool takeCards = true)
    {
        string world = Send("wait 0.1");
        bool reached;
        for (int i = 0; !(reached = done(world)) && i < steps; i++)
        {
            string space = takeCards || (LastScreen = Screen()).Contains("text Header: \"Upgrade\"") ? "press space" : "wait 0.02";
            var to = target(world);
            if (to == null) { world = Send(space, "wait 0.3"); continue; }
            var (x, z) = Position(world, "player");
            float dx = to.Value.x - x, dz = to.Value.z - z;
            string key = Math.Abs(dx) > Math.Abs(dz) ? (dx > 0 ? "d" : "a") : (dz > 0 ? "w" : "s");
            float seconds = Math.Clamp(Math.Max(Math.Abs(dx), Math.Abs(dz)) / 10f, 0.05f, 0.4f);
            world = Send(space, string.Create(CultureInfo.InvariantCulture, $"hold {key} {seconds:0.00}"));
        }
        Assert.True(reached, "not reached:\n" + world);
        return world;
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static int Count(string world, string what) => int.Parse(Regex.Match(world, $"^{what} (\\d+)", RegexOptions.Multiline).Groups[1].Value);

    public static int Health(string world) => int.Parse(Regex.Match(world, "health (\\d+)/").Groups[1].Value);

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

    public void Dispose()
    {
        try { _process.StandardInput.WriteLine("quit"); _process.StandardInput.Close(); if (!_process.WaitForExit(10_000)) _process.Kill(true); }
        catch (InvalidOperationException) { }
        _process.Dispose();
        try { Directory.Delete(_data, true); } catch (IOException) { }
    }
}
