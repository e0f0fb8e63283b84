// The pause menu and the end of a run played through the real scenes: pause, resume, restart, options and quit to
// menu; defeat and victory with their results, what the profile banks, and the Steam lines.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static LiveRun;
using static PlayerSession;

public class SessionTests
{
    /// <summary>A row of the results or statistics screen: label or name, then its value.</summary>
    const string Row = "text (?:Label|Name): \"([^\"]*)\"\\s+text Value: \"([^\"]*)\"()";

    [Fact]
    public void PauseFreezesTheRunAndItsMenuResumesRestartsOpensOptionsAndQuitsToTheMenu()
    {
        using var run = new LiveRun(waves: 20);
        run.Send(StartRun);
        string before = run.Send("wait 5");
        string paused = run.Send("press p", "wait 2");
        string pauseMenu = run.Screen();
        string resumed = run.Send("press space", "wait 1");                    // A on Resume
        string back = run.Send("press p", "press escape", "wait 1");           // B
        Assert.InRange(Time(paused) - Time(before), 0f, 0.05f);                // two seconds paused: the run stood still
        Assert.Equal("PAUSED", Text(pauseMenu, "Header"));
        Assert.Equal("Resume", Highlighted(pauseMenu));
        Assert.InRange(Time(resumed) - Time(paused), 0.95f, 1.1f);             // and went on after A on Resume
        Assert.InRange(Time(back) - Time(resumed), 0.95f, 1.1f);               // or after B

        // Restart: the first frames of the new session show an empty arena and no kills.
        string restarted = run.Send("press p", "press downArrow", "press space");
        for (int i = 0; Regex.Matches(run.Output, "loaded scene : Game").Count < 2; i++)
        {
            Assert.True(i < 100, "no new session:\n" + restarted);
            restarted = run.Send("wait 0.05");
        }
        restarted = run.Send("wait 0.05");
        Assert.Equal(0, Count(restarted, "loot"));
        Assert.Equal(0, Kills(restarted, "AutoAim"));
        string running = run.Send("wait 4");
        string screen = run.Screen();
        Assert.DoesNotContain("PAUSED", screen);
        Assert.Matches("text Time: \"19:5[0-9]\"", screen);

        string options = run.Screen("press p", "press downArrow", "press downArrow", "press space", "wait 0.5", "press downArrow", "press leftArrow");
        Assert.Equal("Options", Text(options, "Header"));                      // over the run's HUD
        Assert.Contains("text Time:", options);
        Assert.Contains("audio GameTrackIntro volume=0.90", options);          // music 10 -> 9 applies at once
        Assert.InRange(Time(run.Send("press escape", "wait 1")) - Time(running), 0.95f, 1.15f); // still while open, running once closed

        string menu = run.Screen("press p", "press downArrow", "press downArrow", "press downArrow", "press space", "wait 4"); // Quit to menu
        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", menu);
        Assert.Equal("Play", Highlighted(menu));
        Assert.Contains("audio MainMenuTrack volume=0.90", menu);
        string again = run.Screen("press space", "wait 1", "press space", "wait 3");
        Assert.Contains("scenes: Boot, SteamPlatform, Game*", again);          // the menu starts a run as after boot
        Assert.Matches("text Time: \"19:5[0-9]\"", again);
        Assert.DoesNotContain("Exception", run.Output);

        var saved = SavedProfile(run.DataDir);
        Assert.Equal(3, saved.Statistics.Runs);                                // the first run, its restart, the run after the menu
        Assert.Equal(0, saved.CompletedRuns);                                  // abandoned runs bank nothing
        Assert.Equal(0, saved.MetaCurrency);
    }

    [Fact]
    public void ADefeatShowsTheResultsAndTheProfileKeepsThemAfterARestart()
    {
        // The Challenger has a single pip (health pickups aside): the enemies it rams end the run within three waves.
        using var run = OnShip(SubShipType.Challenger, waves: 3);
        run.SteerTo(Collecting, w => Regex.IsMatch(w, "credits [1-9]") || Health(w) == 0);
        string world = run.SteerTo(w => Nearest(w, "enemy"), Ended);
        Assert.Equal(0, Health(world));
        Assert.Equal("GAME OVER", Text(run.Screen("wait 4"), "Header"));
        string results = run.Screen("press space", "wait 6");
        string stats = run.Screen("press space", "wait 4", "press downArrow", "press downArrow", "press space", "wait 1");
        Assert.Contains("[Steam] rich presence steam_display=#Statistics", run.Output);
        Assert.DoesNotContain("Exception", run.Output);

        Assert.Equal("RESULTS", Text(results, "Header"));
        Assert.Contains("NEW RECORD!", results);
        string kills = Value(results, "Kills"), time = Value(results, "Time"), credits = Value(results, "Credits");
        Assert.Equal(Regex.Matches(results, "text Kills: \"(\\d+)\"").Sum(m => int.Parse(m.Groups[1].Value)), int.Parse(kills));
        Assert.Equal(Regex.Match(world, "credits (\\d+)").Groups[1].Value, credits);
        // Banked at the session's end: a shot still in flight may add a kill to the results afterwards.
        string banked = Value(stats, "Enemies destroyed");
        Assert.InRange(int.Parse(banked), Math.Max(0, int.Parse(kills) - 2), int.Parse(kills));
        string[] rows = { "Completed runs", "1", "Wins", "0", "Enemies destroyed", banked, "Credits collected", credits, "Average time survived", time };
        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", stats);
        AssertRows(stats, Row, rows);

        // The program started again on the same data folder: the statistics and the credits are still there.
        using var again = new PlayerSession(run.DataDir);
        var s = Blocks(again.Run("wait 5", "press downArrow", "press downArrow", "press space", "wait 1", "screen",
            "press escape", "wait 1", "press upArrow", "press upArrow", "press space", "wait 1", "screen"));
        AssertRows(s[0], Row, rows);
        Assert.Equal(credits, Text(s[1], "Coins"));

        var saved = SavedProfile(run.DataDir);
        Assert.Equal(saved.TotalTimeSurvived, saved.LongestTimeAlive);
        var picked = Regex.Matches(Regex.Match(world, "^kills.*$", RegexOptions.Multiline).Value, "(\\w+)\\*?=").Select(m => m.Groups[1].Value)
            .Except(new[] { "AutoAim", "ActivatableBomb" });                   // the starter gun and the bomb are never picks
        Assert.Equal(picked.OrderBy(x => x), saved.WeaponsPicks.Select(p => p.id.ToString()).OrderBy(x => x));
    }

    [Fact]
    public void SurvivingEveryWaveWinsAndEachMinuteUnlocksItsAchievement()
    {
        // The shop's extra health and a ship that keeps away from enemies; test aid `--waves 1`: a one-minute run.
        using var run = new LiveRun(Shop(ShopUpgradeType.ExtraHealth));
        run.Send(StartRun);
        Assert.Matches("text Time: \"00:5[0-9]\"", run.Screen());
        Assert.NotEqual(0, Health(run.SteerTo(Collecting, Ended)));
        Assert.Equal("VICTORY", Text(run.Screen("wait 4"), "Header"));
        string results = run.Screen("press space", "wait 6");
        Assert.Equal("RESULTS", Text(results, "Header"));
        Assert.Equal("01:00", Value(results, "Time"));
        Assert.Contains("scenes: Boot, SteamPlatform, Menu*", run.Screen("press space", "wait 4"));
        Assert.DoesNotMatch("(?m)^Error:|Exception", run.Output);               // no weapon acts on a destroyed enemy

        var saved = SavedProfile(run.DataDir);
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
