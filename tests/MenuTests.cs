// The main menu's jobs played through the real scenes by the player program: boot, keyboard and pad navigation,
// quit, the frame-rate overlay, choosing and unlocking a ship, the shop, the statistics and the options.
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static PlayerSession;

/// <summary>
/// Each test drives its own PlayerSession with typed commands and reads the blocks that each
/// `screen` command prints, in order. Unlike the other test classes, it does not join the InProcess
/// collection.
/// </summary>
public class MenuTests
{
    const string Boot = "wait 5"; // fade, video and button springs are over

    [Fact]
    public void BootShowsLocalizedMenuAndArrowsMoveTheHighlight()
    {
        using var player = new PlayerSession();
        // The three screens are read after boot, after one down, and after two ups. Boot starts on
        // Play, down moves to Shop, and the first up returns to Play. The second up leaves the
        // highlight on Play, so it does not wrap to Quit.
        string output = player.Run(Boot, "screen", "press downArrow", "screen", "press upArrow", "press upArrow", "screen");
        var s = PlayerSession.Blocks(output);
        Assert.DoesNotContain("Exception", output);
        // By the first screen the fade image is gone and the menu music is playing.
        Assert.DoesNotContain("image FadeScreen", s[0]);
        Assert.Contains("audio MainMenuTrack", s[0]);
        // The five labels must appear in this order, read from every `text Label` line of the
        // first screen.
        Assert.Equal(new[] { "Play", "Shop", "Statistics", "Options", "Quit" },
            Regex.Matches(s[0], "text Label: \"([^\"]*)\"").Select(m => m.Groups[1].Value));
        Assert.Equal(new[] { "Play", "Shop", "Play" }, s.Select(Highlighted));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        using var player = new PlayerSession();
        // Four downs from Play reach Quit, the fifth entry, and space presses it.
        string output = player.Run(Boot, "press downArrow", "press downArrow", "press downArrow", "press downArrow", "press space", "wait 1", "screen");
        Assert.Contains("== application quit ==", output);
        // After the quit, the final `screen` prints no block at all.
        Assert.Empty(PlayerSession.Blocks(output));
    }

    [Fact]
    public void F11TogglesTheFrameRateOverlay()
    {
        using var player = new PlayerSession();
        // The first F11 shows the overlay and the second hides it again.
        var s = PlayerSession.Blocks(player.Run(Boot, "press f11", "screen", "press f11", "screen"));
        // The overlay reads a whole fps count, then a frame time in ms that may have decimals.
        Assert.Matches("text StatsText: \"\\d+ fps [\\d.]+ ms\"", s[0]);
        Assert.DoesNotContain("StatsText", s[1]);
    }

    [Fact]
    public void AVirtualPadDrivesTheMenu()
    {
        using var player = new PlayerSession();
        // Two pad downs go from Play through Shop to Statistics, and A opens that page. B closes
        // it, and one up from Statistics lands on Shop.
        var s = PlayerSession.Blocks(player.Run(Boot, "pad connect", "pad press down", "pad press down", "pad press a", "wait 1", "screen",
            "pad press b", "wait 1", "pad press up", "screen"));
        Assert.Equal("Statistics", Text(s[0], "Header"));
        Assert.Equal("<sprite=5/> Back", Text(s[0], "ConsoleButtons")); // a pad shows button images, not keys
        Assert.DoesNotContain("Header", s[1]);
        Assert.Equal("Shop", Highlighted(s[1]));
    }

    [Fact]
    public void ChoosingAShipLoadsTheGameAndClosesTheMenu()
    {
        using var player = new PlayerSession();
        // The first space opens ship selection, which shows the Standard ship, and the second
        // space chooses it.
        string output = player.Run(Boot, "press space", "wait 1", "screen", "press space", "wait 3", "screen");
        var s = PlayerSession.Blocks(output);
        Assert.Equal("Standard", Text(s[0], "Title"));
        Assert.Contains("loading : Game", output);
        // The scenes line must list Game and no longer list Menu.
        Assert.Matches("scenes: [^\n]*Game", s[1]);
        Assert.DoesNotMatch("scenes: [^\n]*Menu", s[1]);
        // The default ship is saved as unlocked once it has been played.
        Assert.False(SavedProfile(player.DataDir).GetSubShipData(SubShipType.Default).IsLocked);
    }

    [Fact]
    public void HoldingSpaceUnlocksAnAffordableShip()
    {
        using var player = new PlayerSession();
        // With 130 coins, right arrow moves the selection to the Randomizer ship. It is bought for
        // 100, which leaves the 30 checked below.
        WriteProfile(player.DataDir, p => p.MetaCurrency = 130);
        string output = player.Run(Boot, "press space", "wait 1", "press rightArrow", "hold space 0.5", "screen", "wait 1", "screen",
            "hold space 1.2", "wait 0.5", "screen", "press space", "wait 3");
        var s = PlayerSession.Blocks(output);
        // Holding space for 0.5 s fills the hold bar only partway, so the lock stays on.
        Assert.Matches("Selected: ShipSlotSelected\\s+image Lock: Lock\\s+image HoldProgress: HoldProgress fill=0.[45]", s[0]);
        // After a second with space released, the bar is back to zero and no coins were spent.
        Assert.Matches("Selected: ShipSlotSelected\\s+image Lock: Lock\\s+image HoldProgress: HoldProgress fill=0.00", s[1]);
        Assert.Equal("130", Text(s[1], "Coins"));
        // Holding for 1.2 s completes the unlock: the lock image gives way to the ship's icon and
        // 100 of the 130 coins are spent.
        Assert.Matches("Selected: ShipSlotSelected\\s+image Icon: ShipIcon_Randomizer\\s+image Unselected", s[2]);
        Assert.Equal("30", Text(s[2], "Coins"));
        // The saved profile agrees with the screen: 30 coins, Randomizer unlocked and chosen as
        // the current ship.
        var saved = SavedProfile(player.DataDir);
        Assert.Equal(30, saved.MetaCurrency);
        Assert.False(saved.GetSubShipData(SubShipType.Randomizer).IsLocked);
        Assert.Equal(SubShipType.Randomizer, saved.CurrentPlayerShipID);
    }

    [Fact]
    public void ShopBuysRefusesAndRefunds()
    {
        using var player = new PlayerSession();
        WriteProfile(player.DataDir, p => p.MetaCurrency = 100);
        // One down from Play selects Shop, and space opens it.
        string[] openShop = { Boot, "press downArrow", "press space", "wait 1" };
        // Space buys the first item, then two rights and space buy speed. Two more rights and
        // space try the reroll, and escape leaves the shop.
        var s = PlayerSession.Blocks(player.Run(openShop.Concat(new[] { "press space", "press rightArrow", "press rightArrow", "press space", "screen",
            "press rightArrow", "press rightArrow", "press space", "screen", "press escape", "wait 1" }).ToArray()));
        Assert.Equal("20", Text(s[0], "Coins"));             // 50 (health) + 30 (speed)
        Assert.Equal("Ship speed <color=#F2B13E>+10%</color>.", Text(s[0], "Description"));
        Assert.Matches("ShopIcon_PlayerSpeedModifier\\s+image Empty: DotEmpty\\s+image Filled: DotFilled", s[0]);
        // With 20 coins left, the 50-coin reroll is refused: the coins stay and the error sound
        // plays.
        Assert.Equal("20", Text(s[1], "Coins"));             // 50 for a reroll is too much
        Assert.Contains("audio UIErrorClip", s[1]);

        // A second run on the same data folder shows the health purchase kept. There, `y` refunds
        // everything: back to 100 coins and no filled dots.
        s = PlayerSession.Blocks(player.Run(openShop.Concat(new[] { "screen", "press y", "screen" }).ToArray()));
        Assert.Equal("20", Text(s[0], "Coins"));
        Assert.Matches("ShopIcon_ExtraHealth\\s+image Empty: DotEmpty\\s+image Filled: DotFilled", s[0]);
        Assert.Equal("100", Text(s[1], "Coins"));
        Assert.DoesNotContain("DotFilled", s[1]);
    }

    [Fact]
    public void StatisticsShowTheProfile()
    {
        using var player = new PlayerSession();
        // Worked values for the rows below. 3725 s is 1 h 2 min 5 s, so it shows as 01:02:05. 1
        // win in 4 runs is 25%. 1234.4 is shown as 1234. 75 s shows as 01:15. The average is 3725
        // / 4 = 931.25 s, shown as 15:31.
        WriteProfile(player.DataDir, p =>
        {
            (p.TotalTimeSurvived, p.TotalEnemiesKilled, p.CompletedRuns, p.Wins) = (3725f, 42f, 4, 1);
            (p.TotalCreditsCollected, p.TotalPlayerDistanceTraveled, p.TotalTimeSpentOnUpgradeScreen) = (321, 1234.4f, 75f);
        });
        var s = PlayerSession.Blocks(player.Run(Boot, "press downArrow", "press downArrow", "press space", "wait 1", "press downArrow", "press downArrow", "screen"));
        // The empty third group gives this pattern three groups, as in the options pattern, where
        // a row's value sits in the second or the third.
        AssertRows(s[0], "text Name: \"([^\"]*)\"\\s+text Value: \"([^\"]*)\"()", "Favourite weapon", "None",
            "Total time survived", "01:02:05", "Enemies destroyed", "42", "Win rate", "25%", "Completed runs", "4", "Wins", "1",
            "Credits collected", "321", "Distance travelled", "1234", "Time on upgrade screen", "01:15", "Average time survived", "15:31");
        // Two downs from the first row, Favourite weapon, leave the highlight on the second row.
        Assert.Matches("image Selected: StatSelected\\s+text Name: \"Total time survived\"", s[0]); // moved down twice
    }

    [Fact]
    public void OptionsAreAppliedSavedAndRestored()
    {
        using var player = new PlayerSession();
        // Three downs from Play reach Options, the fourth entry.
        string[] openOptions = { Boot, "press downArrow", "press downArrow", "press downArrow", "press space", "wait 1" };
        var s = PlayerSession.Blocks(player.Run(openOptions.Concat(new[] {
            "press rightArrow", "press rightArrow", "press space",             // language: French, applied with A
            "press downArrow", "press leftArrow", "press leftArrow",          // music 10 -> 8 (auto-confirm)
            "press downArrow", "press downArrow", "press rightArrow", "press space", // resolution 2560 x 1440 -> 1920 x 1080
            "press downArrow", "press rightArrow", "press space",             // refresh rate 60 -> 144 Hz
            "press downArrow", "press rightArrow", "press rightArrow", "press space", // display mode: windowed
            "press downArrow", "press leftArrow", "press space",              // v-sync off
            "press downArrow", "press rightArrow", "press space",             // anti-aliasing FXAA
            "press downArrow", "press leftArrow",                             // bloom off
            "press downArrow", "press downArrow", "press downArrow", "press rightArrow", // camera zoom Normal
            "wait 0.5", "screen", "press escape", "wait 1" }).ToArray()));
        // After French is applied, the first screen already shows the French label.
        Assert.Contains("text Label: \"Langue\"", s[0]); // every text switched at once
        // Music 8 of 10 shows as a volume of 0.80.
        Assert.Contains("audio MainMenuTrack volume=0.80", s[0]);

        // Running again on the same data folder must bring back every choice made above. That
        // means French text, the music level and the screen mode the player applied.
        string restarted = player.Run(openOptions.Concat(new[] { "screen" }).ToArray());
        var o = PlayerSession.Blocks(restarted)[0];
        Assert.Contains("text Label: \"Jouer\"", o);
        Assert.Contains("audio MainMenuTrack volume=0.80", o);
        Assert.Contains("display: 1920 x 1080 @ 144Hz Windowed", o);      // the player restored the screen mode
        // Each row pairs a label with either a text value or a slider number. So Musique is read
        // from the slider and the other rows from their text values.
        AssertRows(o, "text Label: \"([^\"]*)\"\\s+(?:text Value: \"([^\"]*)\"|slider Slider: (\\d+))", "Langue", "Français",
            "Musique", "8", "Résolution", "1920 x 1080", "Fréquence", "144 Hz", "Mode d'affichage", "Fenêtré", "V-Sync", "Non",
            "Anticrénelage", "FXAA", "Flou lumineux", "Non", "Zoom de la caméra", "Normal");
    }
}
