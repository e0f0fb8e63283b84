// The pause menu and the end of a run (issues 13, 14 and 16) played through the real scenes: pause, resume, restart,
// options and quit to menu; defeat and victory with their results, what the profile banks, and the Steam lines.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static PlayerSession;

public class SessionTests
{
    /// <summary>A row of the results or statistics screen: label or name, then its value.</summary>
    const string Row = "text (?:Label|Name): \"([^\"]*)\"\\s+text Value: \"([^\"]*)\"()";

    /// <summary>The game's clock (`world` prints the scaled time, which stands still while the run is paused).</summary>
    static float Clock(string world) => float.Parse(Regex.Match(world, "t=([\\d.]+)s").Groups[1].Value, CultureInfo.InvariantCulture);

    static string Value(string screen, string label) => Regex.Match(screen, $"text Label: \"{label}\"\\s+text Value: \"([^\"]*)\"").Groups[1].Value;

    [Fact]
    public void PauseFreezesTheRunAndItsMenuResumesRestartsOpensOptionsAndQuitsToTheMenu()
    {
        using var player = new PlayerSession();
        string output = player.Run(StartRun.Concat(new[] {
            "wait 15", "world", "press p", "wait 2", "world", "screen",
            "press space", "wait 1", "world",                                        // A on Resume
            "press p", "press escape", "wait 1", "world",                            // B
            "press p", "press downArrow", "press space", "wait 4", "world", "screen", // Restart
            "press p", "press downArrow", "press downArrow", "press space", "wait 0.5", "press downArrow", "press leftArrow", "screen", // Options: music 10 -> 9
            "press escape", "wait 1", "world",
            "press p", "press downArrow", "press downArrow", "press downArrow", "press space", "wait 4", "screen", // Quit to menu
            "press space", "wait 1", "press space", "wait 3", "screen" }).ToArray());
        var w = Blocks(output, "world");
        var s = Blocks(output);
        Assert.DoesNotContain("Exception", output);

        Assert.InRange(Clock(w[1]) - Clock(w[0]), 0f, 0.05f);                     // two seconds paused: the run stood still
        Assert.Equal("PAUSED", Text(s[0], "Header"));
        Assert.Equal("Resume", Highlighted(s[0]));
        Assert.InRange(Clock(w[2]) - Clock(w[1]), 0.95f, 1.1f);                   // and went on after A on Resume
        Assert.InRange(Clock(w[3]) - Clock(w[2]), 0.95f, 1.1f);                   // or after B
        Assert.DoesNotContain("PAUSED", s[1]);

        int Kills(string world) => int.Parse(Regex.Match(world, "AutoAim\\*?=(\\d+)").Groups[1].Value);
        Assert.True(LiveRun.Count(w[4], "loot") < LiveRun.Count(w[3], "loot") / 2, w[4]); // restarted: the old arena is gone
        Assert.True(Kills(w[4]) < Kills(w[3]) / 2, w[4]);                         // and a new session counts
        Assert.Matches("text Time: \"19:5[0-9]\"", s[1]);

        Assert.Equal("Options", Text(s[2], "Header"));                            // over the run's HUD
        Assert.Contains("text Time:", s[2]);
        Assert.Contains("audio GameTrackIntro volume=0.90", s[2]);                // the change applies at once
        Assert.InRange(Clock(w[5]) - Clock(w[4]), 0.95f, 1.15f);                  // still while open, running once closed

        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", s[3]);
        Assert.Equal("Play", Highlighted(s[3]));
        Assert.Contains("audio MainMenuTrack volume=0.90", s[3]);
        Assert.Contains("scenes: Boot, SteamPlatform, Game*", s[4]);              // the menu starts a run as after boot
        Assert.Matches("text Time: \"19:5[0-9]\"", s[4]);

        var saved = SavedProfile(player);
        Assert.Equal(3, saved.Statistics.Runs);                                   // the first run, its restart, the run after the menu
        Assert.Equal(0, saved.CompletedRuns);                                     // abandoned runs bank nothing
        Assert.Equal(0, saved.MetaCurrency);
    }

    [Fact]
    public void ADefeatShowsTheResultsAndTheProfileKeepsThemAfterARestart()
    {
        string data = null;
        using var run = new LiveRun(dir => data = dir);
        run.Send(StartRun);
        run.SteerTo(w => LiveRun.Nearest(w, "loot"), w => Regex.IsMatch(w, "credits [1-9]"));
        string world = run.SteerTo(w => LiveRun.Nearest(w, "enemy"), w => LiveRun.Health(w) == 0, 400);
        run.Send("wait 4");
        Assert.Equal("GAME OVER", Text(run.Screen(), "Header"));
        run.Send("press space", "wait 6");
        string results = run.Screen();
        run.Send("press space", "wait 4", "press downArrow", "press downArrow", "press space", "wait 1");
        string stats = run.Screen();
        Assert.Contains("[Steam] rich presence steam_display=#Statistics", run.Output);
        Assert.DoesNotContain("Exception", run.Output);

        Assert.Equal("RESULTS", Text(results, "Header"));
        Assert.Contains("NEW RECORD!", results);
        string kills = Value(results, "Kills"), time = Value(results, "Time"), credits = Value(results, "Credits");
        Assert.Equal(Regex.Matches(results, "text Kills: \"(\\d+)\"").Sum(m => int.Parse(m.Groups[1].Value)), int.Parse(kills));
        Assert.Equal(Regex.Match(world, "credits (\\d+)").Groups[1].Value, credits);
        // Banked at the session's end: a shot still in flight may add a kill to the results afterwards.
        string banked = Regex.Match(stats, "text (?:Label|Name): \"Enemies destroyed\"\\s+text Value: \"(\\d+)\"").Groups[1].Value;
        Assert.InRange(int.Parse(banked), Math.Max(1, int.Parse(kills) - 2), int.Parse(kills));
        string[] rows = { "Completed runs", "1", "Wins", "0", "Enemies destroyed", banked, "Credits collected", credits, "Average time survived", time };
        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", stats);
        AssertRows(stats, Row, rows);

        // The program started again on the same data folder: the statistics and the credits are still there.
        using var again = new PlayerSession(data);
        var s = Blocks(again.Run("wait 5", "press downArrow", "press downArrow", "press space", "wait 1", "screen",
            "press escape", "wait 1", "press upArrow", "press upArrow", "press space", "wait 1", "screen"));
        AssertRows(s[0], Row, rows);
        Assert.Equal(credits, Text(s[1], "Coins"));

        var saved = SavedProfile(again);
        Assert.Equal(saved.TotalTimeSurvived, saved.LongestTimeAlive);
        var picked = Regex.Matches(Regex.Match(world, "^kills.*$", RegexOptions.Multiline).Value, "(\\w+)\\*?=").Select(m => m.Groups[1].Value)
            .Except(new[] { "AutoAim", "ActivatableBomb" });                   // the starter gun and the bomb are never picks
        Assert.Equal(picked.OrderBy(x => x), saved.WeaponsPicks.Select(p => p.id.ToString()).OrderBy(x => x));
    }

    [Fact]
    public void SurvivingEveryWaveWinsAndEachMinuteUnlocksItsAchievement()
    {
        string data = null;
        using var run = new LiveRun(dir =>
        {
            data = dir;                                                   // the shop's extra health keeps the idle ship alive
            var profile = new PlayerProfile.ProfileData();
            profile.ShopUpgrades.Add(new PlayerProfile.ShopUpgradeData { ID = ShopUpgradeType.ExtraHealth, CurrentLevel = 3, MaxLevel = 3 });
            new AbstractStorage(profile).Save(System.IO.Path.Combine(dir, "profile_0.bin"));
        }, "--waves 1");                                                  // test aid: only the first wave is loaded, a one-minute run
        run.Send(StartRun);
        Assert.Matches("text Time: \"00:5[0-9]\"", run.Screen());
        string world = run.Send("wait 0.1");
        for (int i = 0; i < 200 && !world.Contains("wave 2/1"); i++)
        {
            world = run.Send("press space", "wait 1");                    // SPACE takes upgrade cards
            Assert.NotEqual(0, LiveRun.Health(world));
        }
        run.Send("wait 4");
        Assert.Equal("VICTORY", Text(run.Screen(), "Header"));
        run.Send("press space", "wait 6");
        string results = run.Screen();
        Assert.Equal("RESULTS", Text(results, "Header"));
        Assert.Equal("01:00", Value(results, "Time"));
        run.Send("press space", "wait 4");
        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", run.Screen());
        Assert.DoesNotContain("Exception", run.Output);

        var saved = SavedProfile(new PlayerSession(data));
        Assert.Equal((1, 1, 60f), (saved.Wins, saved.CompletedRuns, saved.LongestTimeAlive));

        // The Steamworks stand-in's lines: the menu, the run's first minute, its achievement, the end screen, the menu.
        var steam = Regex.Matches(run.Output, "^\\[Steam\\] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.TrimEnd()).ToList();
        Assert.Equal(new[] { "achievement SURVIVE1 set" }, steam.Where(l => l.StartsWith("achievement")));
        int at = 0;
        foreach (var line in new[] { "#Menu", "#Surviving minutes=1", "achievement SURVIVE1 set", "#Surviving minutes=2", "#Statistics", "#Menu" })
        {
            at = steam.FindIndex(at, l => l == line || l == "rich presence steam_display=" + line) + 1;
            Assert.True(at > 0, line + " missing after the lines before it:\n" + string.Join("\n", steam));
        }
    }
}
