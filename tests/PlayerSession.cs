// Test helper: starts the player (host) in its own process with a temporary data folder, types the
// commands and returns what it printed; writes and reads the saved profile as the game does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public sealed class PlayerSession : IDisposable
{
    public string DataDir { get; }
    readonly bool _ownsDir;

    public PlayerSession(string dataDir = null)
    {
        _ownsDir = dataDir == null;
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "gs-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
    }

    /// <summary>Runs the player on the given command lines (a final quit is added) and returns its output.</summary>
    public string Run(params string[] commands)
    {
        var psi = StartInfo(DataDir);
        psi.RedirectStandardError = true;
        using var process = Process.Start(psi);
        var stderr = process.StandardError.ReadToEndAsync();
        var stdout = process.StandardOutput.ReadToEndAsync();
        foreach (var line in commands.Append("quit")) process.StandardInput.WriteLine(line);
        process.StandardInput.Close();
        if (!process.WaitForExit(600_000)) { process.Kill(true); throw new TimeoutException("player did not finish"); }
        return stdout.Result + stderr.Result;
    }

    /// <summary>The player program on a data folder, its input and output redirected; `args` are more options.</summary>
    internal static ProcessStartInfo StartInfo(string dataDir, string args = "")
    {
        string host = typeof(Player).Assembly.Location;
        return new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{dataDir}\" {args}")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(host),
        };
    }

    /// <summary>The blocks that `screen` (or `world`) printed, in order.</summary>
    public static List<string> Blocks(string output, string kind = "screen")
    {
        var blocks = new List<string>();
        int at = 0;
        while ((at = output.IndexOf($"== {kind} ", at, StringComparison.Ordinal)) >= 0)
        {
            int end = output.IndexOf("== end ==", at, StringComparison.Ordinal);
            blocks.Add(output.Substring(at, (end < 0 ? output.Length : end) - at));
            at = end < 0 ? output.Length : end;
        }
        return blocks;
    }

    /// <summary>Boot, SPACE on "play", SPACE on the first ship: the Game scene is up once the fade is gone.</summary>
    public static readonly string[] StartRun = { "wait 5", "press space", "wait 1", "press space", "wait 2.5" };

    /// <summary>A saved profile where every ship is unlocked.</summary>
    public static void AllShips(PlayerProfile.ProfileData data)
    {
        foreach (SubShipType id in Enum.GetValues(typeof(SubShipType))) data.SubShips.Add(new PlayerProfile.SubShipData { ID = id });
    }

    /// <summary>StartRun on `ship`, picked in the ship menu (RIGHT moves along the slots) of a profile with AllShips.</summary>
    public static string[] StartRunOn(SubShipType ship) =>
        StartRun[..3].Concat(Enumerable.Repeat("press rightArrow", (int)ship)).Concat(StartRun[3..]).ToArray();

    /// <summary>The label of the highlighted row (main menu buttons).</summary>
    public static string Highlighted(string screen) =>
        Regex.Match(screen, "image Highlight: MenuButtonSelected\\s+text Label: \"([^\"]*)\"").Groups[1].Value;

    /// <summary>The value beside a label (a row of the results or statistics screen).</summary>
    public static string Value(string screen, string label) => Regex.Match(screen, $"text (?:Label|Name): \"{label}\"\\s+text Value: \"([^\"]*)\"").Groups[1].Value;

    public static string Text(string screen, string name) => Regex.Match(screen, $"text {name}: \"([^\"]*)\"").Groups[1].Value;

    /// <summary>Checks name/value pairs of the rows the pattern finds (groups: name, then the value in group 2 or 3).</summary>
    public static void AssertRows(string screen, string pattern, params string[] nameValue)
    {
        var rows = Regex.Matches(screen, pattern).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value + m.Groups[3].Value);
        for (int i = 0; i < nameValue.Length; i += 2) Assert.Equal(nameValue[i + 1], rows[nameValue[i]]);
    }

    /// <summary>Writes profile slot 0 through the game's own classes, as a previous run would have.</summary>
    public static void WriteProfile(string dataDir, Action<PlayerProfile.ProfileData> fill)
    {
        var data = new PlayerProfile.ProfileData();
        fill(data);
        new AbstractStorage(data).Save(Path.Combine(dataDir, "profile_0.bin"));
    }

    public static PlayerProfile.ProfileData SavedProfile(string dataDir) =>
        (PlayerProfile.ProfileData)AbstractStorage.Load(File.ReadAllBytes(Path.Combine(dataDir, "profile_0.bin")));

    /// <summary>Shop upgrades bought to their top level (3).</summary>
    public static Action<PlayerProfile.ProfileData> Shop(params ShopUpgradeType[] items) => p =>
        p.ShopUpgrades.AddRange(items.Select(id => new PlayerProfile.ShopUpgradeData { ID = id, CurrentLevel = 3, MaxLevel = 3 }));

    public void Dispose()
    {
        if (_ownsDir) try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
