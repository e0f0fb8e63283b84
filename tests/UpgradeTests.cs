// Level-ups, upgrade cards, a mutation and each ship's own rule (issues 11, 12 and 15), played through the real
// scenes: a profile where every ship is unlocked, the ship chosen in the ship menu, then LiveRun steps.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class UpgradeTests
{
    /// <summary>A run on `ship`, picked in the ship menu (RIGHT moves along the slots) of a saved profile.</summary>
    static LiveRun Run(SubShipType ship = SubShipType.Default, Action<PlayerProfile.ProfileData> profile = null)
    {
        var run = new LiveRun(dir =>
        {
            var data = new PlayerProfile.ProfileData();
            foreach (SubShipType id in Enum.GetValues(typeof(SubShipType))) data.SubShips.Add(new PlayerProfile.SubShipData { ID = id });
            profile?.Invoke(data);
            new AbstractStorage(data).Save(Path.Combine(dir, "profile_0.bin"));
        });
        run.Send(new[] { "wait 5", "press space", "wait 1" }.Concat(Enumerable.Repeat("press rightArrow", (int)ship))
            .Concat(new[] { "press space", "wait 2.5" }).ToArray());
        return run;
    }

    /// <summary>Shop upgrades bought to their top level (3).</summary>
    static Action<PlayerProfile.ProfileData> Shop(params ShopUpgradeType[] items) => p =>
        p.ShopUpgrades.AddRange(items.Select(id => new PlayerProfile.ShopUpgradeData { ID = id, CurrentLevel = 3, MaxLevel = 3 }));

    static string Screen(LiveRun run, params string[] commands)
    {
        run.Send(commands);
        return run.Screen();
    }

    static int Number(string text, string pattern) => int.Parse(Regex.Match(text, pattern).Groups[1].Value);
    static int Level(string world) => Number(world, "level (\\d+)");
    static int Kills(string world, string weapon) => Regex.Match(world, $"kills.* {weapon}\\*?=(\\d+)") is { Success: true } m ? int.Parse(m.Groups[1].Value) : -1;
    static float Time(string world) => float.Parse(Regex.Match(world, "t=([\\d.]+)s").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Away from an enemy closer than 5 units (inside the arena), else to where `to` says (null: stay).</summary>
    static Func<string, (float x, float z)?> Dodging(Func<string, (float x, float z)?> to) => w =>
    {
        var (x, z) = LiveRun.Position(w, "player");
        if (LiveRun.Nearest(w, "enemy") is { } e && Math.Abs(e.x - x) + Math.Abs(e.z - z) < 5)
            return (Math.Clamp(2 * x - e.x, -45f, 45f), Math.Clamp(2 * z - e.z, -45f, 45f));
        return to(w);
    };

    static readonly Func<string, (float x, float z)?> Collecting = Dodging(w => LiveRun.Nearest(w, "loot"));

    /// <summary>The upgrade screen's cards: icon (the IdUpgrade name), title and level line.</summary>
    static (string id, string title, string level)[] Cards(string screen) => Regex.Matches(screen,
            "image Icon: Icon_(\\w+)\\s+text Title: \"([^\"]*)\"\\s+text Level: \"([^\"]*)\"")
        .Select(m => (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value)).ToArray();

    [Fact]
    public void LevelUpStopsTimeShowsCardsRerollsOnceAndThePickKills()
    {
        using var run = Run();
        run.SteerTo(Collecting, w => Level(w) >= 2);
        float stopped = Time(run.Send("wait 1"));
        string screen = run.Screen();
        var cards = Cards(screen);
        Assert.Equal(3, cards.Length);
        Assert.All(cards, c => Assert.Matches("^(New|\\d/\\d)$", c.level));
        Assert.Contains("text Description: \"", screen);
        Assert.Contains("Reroll (<color=#F2B13E>1</color>)", screen);
        Assert.Equal(stopped, Time(run.Send("wait 2")));              // the screen holds the game

        run.Send("press y", "wait 1");
        screen = run.Screen();
        var rerolled = Cards(screen);
        Assert.Equal(3, rerolled.Length);
        Assert.NotEqual(cards, rerolled);
        Assert.Contains("Reroll (<color=#F2B13E>0</color>)", screen);
        run.Send("press y");
        Assert.Contains("audio UIErrorClip", run.Screen());             // no attempt left

        // A new weapon that kills by itself within seconds: LEFT/RIGHT from the middle card.
        string[] quickKillers = { "Supercharge", "QuadLazer", "Orbiters", "Sniper", "ClockGun", "AlliedShip", "Penetragon", "SpiralProjectile", "Boomerang", "ProximityBlaster" };
        int pick = Array.FindIndex(rerolled, c => c.level == "New" && quickKillers.Contains(c.id));
        bool fires = pick >= 0;
        if (!fires) pick = 1;                                          // else the middle card: a weapon levelled or added
        string weapon = rerolled[pick].id;
        run.Send(Enumerable.Repeat(pick < 1 ? "press leftArrow" : "press rightArrow", Math.Abs(pick - 1)).Append("press space").ToArray());
        string world = run.Send("wait 1");
        Assert.True(Time(world) > stopped + 0.5f);                     // play resumed
        Assert.True(!fires || Kills(world, weapon) >= 0);               // a new weapon is registered for the results
        Assert.Contains("image Icon: Icon_" + weapon, run.Screen());    // and shown on the HUD
        if (fires) run.SteerTo(Collecting, w => Kills(w, weapon) > 0);
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void AMutationPickupMutatesAWeaponAndTheWarpClearsAround()
    {
        // The pickup comes minutes into the run: the Drifter (its blast shield absorbs hits) with health, invulnerability
        // and speed bought in the shop, and cards taken as they come.
        using var run = Run(SubShipType.Drifter, Shop(ShopUpgradeType.ExtraHealth, ShopUpgradeType.IncreaseInvulnerabilityDuration, ShopUpgradeType.PlayerSpeedModifier));
        // SPACE only takes upgrade cards, so the mutation screen waits for the test's A.
        bool Shown() => run.LastScreen.Contains("text Header: \"MUTATION\"");
        run.SteerTo(Collecting, w => w.Contains("Mutation(") || Shown(), steps: 3000, takeCards: false);
        run.SteerTo(Dodging(w => LiveRun.Pickup(w, "Mutation")), w => !w.Contains("Mutation(") || Shown(), steps: 500, takeCards: false);
        run.Send("wait 1");
        string screen = run.Screen();
        if (screen.Contains("text Header: \"Upgrade\"")) screen = Screen(run, "press space", "wait 1.5"); // it waits for the cards
        Assert.Contains("text Header: \"MUTATION\"", screen);
        var shown = Regex.Match(screen, "text Title: \"([^\"]+)\"\\s+text Description: \"([^\"]+)\"\\s+image Icon: Icon_(\\w+)");
        Assert.True(shown.Success, screen);
        Assert.DoesNotContain("Upgrade.", shown.Groups[2].Value);        // the weapon's localized mutation text
        string world = run.Send("wait 1");
        float stopped = Time(world);
        int enemies = Number(world, "enemies (\\d+)");
        world = run.Send("press space", "wait 0.1");
        var (x, z) = LiveRun.Position(world, "player");
        bool clear = LiveRun.Nearest(world, "enemy") is not { } e || Math.Abs(e.x - x) + Math.Abs(e.z - z) > 9;
        Assert.True(clear || Number(world, "enemies (\\d+)") < enemies, world); // the warp's radius is 10.5
        world = run.Send("wait 1.5");
        Assert.True(Time(world) > stopped + 0.5f);
        Assert.Matches($"kills.* {shown.Groups[3].Value}\\*=", world);     // marked mutated
        Assert.DoesNotContain("text Header: \"MUTATION\"", run.Screen());
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void RandomizerUpgradesWithoutTheScreen()
    {
        using var run = Run(SubShipType.Randomizer);
        string world = run.SteerTo(Collecting, w => Level(w) >= 2);
        string popup = "text Name: \"[^\"]+\"\\s+text Level: \"Level \\d\\d\"";  // the HUD popup names the upgrade
        var screens = new[] { run.Screen(), Screen(run, "wait 0.5"), Screen(run, "wait 0.5") };
        Assert.All(screens, screen => Assert.DoesNotContain("text Header: \"Upgrade\"", screen));
        Assert.Contains(screens, screen => Regex.IsMatch(screen, popup));
        Assert.True(Time(run.Send("wait 1")) > Time(world) + 1.9f);
    }

    [Fact]
    public void GreedyNeedsDoubleExperienceAndBanksDoubleCredits()
    {
        using var run = Run(SubShipType.Greedy);
        Assert.Matches("level 1 xp \\d+/20 ", run.Send("wait 0.1"));        // twice the first threshold of 10
        run.SteerTo(Collecting, w => Number(w, "credits (\\d+)") > 0);
        int credits = Number(run.SteerTo(w => LiveRun.Nearest(w, "enemy"), w => LiveRun.Health(w) == 0, 400), "credits (\\d+)");
        run.Send("wait 4", "press space", "wait 3", "press space", "wait 4", "press space", "wait 1"); // results, menu, ship menu
        Assert.Equal((2 * credits).ToString(), Regex.Match(run.Screen(), "text Coins: \"(\\d+)\"").Groups[1].Value);
    }

    [Fact]
    public void SandboxRegainsHealthAfterDamage()
    {
        using var run = Run(SubShipType.Sandbox);
        // The first hit starts the regeneration: one point 15 s later (pickups and other hits aside, seen just around it).
        float hit = Time(run.SteerTo(w => LiveRun.Nearest(w, "enemy"), w => LiveRun.Health(w) < Number(w, "health \\d+/(\\d+)")));
        int health = LiveRun.Health(run.SteerTo(Dodging(w => null), w => Time(w) > hit + 14.2f));
        bool regained = false;
        run.SteerTo(Dodging(w => null), w =>
        {
            regained |= LiveRun.Health(w) > health;
            health = LiveRun.Health(w);
            return Time(w) > hit + 15.4f;
        });
        Assert.True(regained);
    }

    [Fact]
    public void WonderKeepsItsExtraWeaponSlot()
    {
        using var run = Run(SubShipType.Wonder);
        run.SteerTo(Collecting, w => Level(w) >= 2);
        run.Send("wait 1", "press space", "wait 1");                     // the screen has refreshed the HUD slots
        Assert.Equal(8, Regex.Matches(run.Screen(), "image Frame: WeaponSlot").Count);
    }

    [Fact]
    public void TimeCrawlerRunsTimeFaster()
    {
        using var run = Run(SubShipType.TimeCrawler);
        float t = Time(run.Send("wait 0.1"));
        Assert.InRange(Time(run.Send("wait 4")) - t, 4.9f, 5.1f);        // 4 s of play, 25 % faster
    }

    [Fact]
    public void DrifterStartsWithPhasingAndBlastShield()
    {
        using var run = Run(SubShipType.Drifter);
        string world = run.Send("wait 0.1");
        Assert.Equal(0, Kills(world, "BlastShield"));
        Assert.Equal(0, Kills(world, "Phasing"));
    }

    [Fact]
    public void ChallengerHasOneHealthDespiteTheShop()
    {
        using var run = Run(SubShipType.Challenger, Shop(ShopUpgradeType.ExtraHealth));
        Assert.Contains("health 1/1", run.Send("wait 0.1"));
    }

    [Fact]
    public void DestroyersGunFiresMissiles()
    {
        using var run = Run(SubShipType.Destroyer);
        var worlds = Enumerable.Range(0, 6).Select(_ => run.Send("wait 1")).ToArray();
        Assert.All(worlds, w => Assert.Contains("projectiles 0", w));   // no gun shots: GameObject missiles
        Assert.True(Kills(worlds[^1], "AutoAim") > Kills(worlds[0], "AutoAim"));
    }
}
