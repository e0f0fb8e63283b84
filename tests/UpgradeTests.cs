// Level-ups, upgrade cards, a mutation and each ship's own rule, played through the real scenes: a profile where every
// ship is unlocked, the ship chosen in the ship menu, then LiveRun steps.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static LiveRun;
using static PlayerSession;

public class UpgradeTests
{
    static int Level(string world) => Number(world, "level (\\d+)");

    /// <summary>The upgrade screen's cards: icon (the IdUpgrade name), title and level line.</summary>
    static (string id, string title, string level)[] Cards(string screen) => Regex.Matches(screen,
            "image Icon: Icon_(\\w+)\\s+text Title: \"([^\"]*)\"\\s+text Level: \"([^\"]*)\"")
        .Select(m => (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value)).ToArray();

    /// <summary>LEFT/RIGHT from the middle card to card `index`, then A.</summary>
    static string[] Take(int index) => Enumerable.Repeat(index < 1 ? "press leftArrow" : "press rightArrow", Math.Abs(index - 1)).Append("press space").ToArray();

    [Fact]
    public void LevelUpStopsTimeShowsCardsRerollsOnceAndThePickKills()
    {
        // Two waves: the cards are taken as they come until one is a new weapon that kills by itself within seconds.
        using var run = OnShip(SubShipType.Default, waves: 2);
        run.SteerTo(Collecting, w => Level(w) >= 2);
        float stopped = Time(run.Send("wait 1"));
        string screen = run.Screen();
        var cards = Cards(screen);
        Assert.Equal(3, cards.Length);
        Assert.All(cards, c => Assert.Matches("^(New|\\d/\\d)$", c.level));
        Assert.Contains("text Description: \"", screen);
        Assert.Contains("Reroll (<color=#F2B13E>1</color>)", screen);
        Assert.Equal(stopped, Time(run.Send("wait 2")));              // the screen holds the game

        screen = run.Screen("press y", "wait 1");
        var rerolled = Cards(screen);
        Assert.Equal(3, rerolled.Length);
        Assert.NotEqual(cards, rerolled);
        Assert.Contains("Reroll (<color=#F2B13E>0</color>)", screen);
        run.Send("press y");
        Assert.Contains("audio UIErrorClip", run.Screen());             // no attempt left

        string[] quickKillers = { "Supercharge", "QuadLazer", "Orbiters", "Sniper", "ClockGun", "AlliedShip", "Penetragon", "SpiralProjectile", "Boomerang", "ProximityBlaster" };
        for (var offer = rerolled; ;)
        {
            int pick = Array.FindIndex(offer, c => c.level == "New" && quickKillers.Contains(c.id));
            string taken = offer[pick < 0 ? 1 : pick].id;                // else the middle card: a weapon levelled or added
            string world = run.Send(Take(pick < 0 ? 1 : pick).Append("wait 1").ToArray());
            Assert.True(Time(world) > stopped + 0.5f);                 // play resumed
            Assert.Contains("image Icon: Icon_" + taken, run.Screen());  // the pick is shown on the HUD
            if (pick >= 0)
            {
                Assert.True(Kills(world, taken) >= 0);                  // a new weapon is registered for the results
                run.SteerTo(Collecting, w => Kills(w, taken) > 0);
                break;
            }
            int level = Level(world);
            run.SteerTo(Collecting, w => Level(w) > level);
            screen = run.Screen("wait 1");
            stopped = Time(run.Send());
            offer = Cards(screen);
        }
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void AMutationPickupMutatesAWeaponAndTheWarpClearsAround()
    {
        // The first pickup comes by 1:45 (host/GameScene.cs), in two waves whose enemies all have a single hit point; the
        // shop's extra health keeps the ship alive, and cards are taken as they come.
        using var run = OnShip(SubShipType.Default, Shop(ShopUpgradeType.ExtraHealth), waves: 2);
        // SPACE only takes upgrade cards, so the mutation screen waits for the test's A.
        bool Shown() => run.LastScreen.Contains("text Header: \"MUTATION\"");
        run.SteerTo(Collecting, w => w.Contains("Mutation(") || Shown(), takeCards: false);
        run.SteerTo(Dodging(w => Pickup(w, "Mutation")), w => !w.Contains("Mutation(") || Shown(), takeCards: false);
        string screen = run.Screen("wait 1");
        if (screen.Contains("text Header: \"Upgrade\"")) screen = run.Screen("press space", "wait 1.5"); // it waits for the cards
        Assert.Contains("text Header: \"MUTATION\"", screen);
        var shown = Regex.Match(screen, "text Title: \"([^\"]+)\"\\s+text Description: \"([^\"]+)\"\\s+image Icon: Icon_(\\w+)");
        Assert.True(shown.Success, screen);
        Assert.DoesNotContain("Upgrade.", shown.Groups[2].Value);        // the weapon's localized mutation text
        string world = run.Send("wait 1");
        float stopped = Time(world);
        int enemies = Number(world, "enemies (\\d+)");
        world = run.Send("press space", "wait 0.1");
        var (x, z) = Position(world, "player");
        bool clear = Nearest(world, "enemy") is not { } e || Math.Abs(e.x - x) + Math.Abs(e.z - z) > 9;
        Assert.True(clear || Number(world, "enemies (\\d+)") < enemies, world); // the warp's point of damage, 10.5 around
        world = run.Send("wait 1.5");
        Assert.True(Time(world) > stopped + 0.5f);
        Assert.Matches($"kills.* {shown.Groups[3].Value}\\*=", world);     // marked mutated
        Assert.DoesNotContain("text Header: \"MUTATION\"", run.Screen());
        Assert.DoesNotContain("Exception", run.Output);
    }

    [Fact]
    public void RandomizerUpgradesWithoutTheScreen()
    {
        using var run = OnShip(SubShipType.Randomizer);
        string world = run.SteerTo(Collecting, w => Level(w) >= 2);
        string popup = "text Name: \"[^\"]+\"\\s+text Level: \"Level \\d\\d\"";  // the HUD popup names the upgrade
        var screens = new[] { run.Screen(), run.Screen("wait 0.5"), run.Screen("wait 0.5") };
        Assert.All(screens, screen => Assert.DoesNotContain("text Header: \"Upgrade\"", screen));
        Assert.Contains(screens, screen => Regex.IsMatch(screen, popup));
        Assert.True(Time(run.Send("wait 1")) > Time(world) + 1.9f);
    }

    [Fact]
    public void GreedyNeedsDoubleExperienceAndBanksDoubleCredits()
    {
        using var run = OnShip(SubShipType.Greedy);
        Assert.Matches("level 1 xp \\d+/20 ", run.Send("wait 0.1"));        // twice the first threshold of 10
        run.SteerTo(Collecting, w => Number(w, "credits (\\d+)") > 0);
        run.SteerTo(w => Nearest(w, "enemy"), Ended);                     // won or lost, the session banks its credits
        int credits = int.Parse(Value(run.Screen("wait 4", "press space", "wait 6"), "Credits")); // the results screen
        Assert.True(credits > 0);
        Assert.Equal((2 * credits).ToString(), Text(run.Screen("press space", "wait 4", "press space", "wait 1"), "Coins")); // menu, ship menu
    }

    [Fact]
    public void SandboxRegainsHealthAfterDamage()
    {
        using var run = OnShip(SubShipType.Sandbox, waves: 3);         // time for hits (see TouchingAnEnemyCostsAPip)
        // A hit starts the regeneration: one point 15 s later, seen in the steps around it. A health pickup taken before
        // then heals the hit first and the regeneration ends with nothing to restore: the ship takes another hit.
        for (;;)
        {
            float hit = Time(run.SteerTo(w => Nearest(w, "enemy"), Hurt));
            string before = run.SteerTo(Dodging(w => null), w => Time(w) > hit + 14.2f);
            int health = Health(before);
            bool regained = false;
            run.SteerTo(Dodging(w => null), w =>
            {
                regained |= Health(w) > health;
                health = Health(w);
                return Time(w) > hit + 15.4f;
            });
            if (!Hurt(before)) continue;
            Assert.True(regained);
            return;
        }
    }

    [Fact]
    public void WonderKeepsItsExtraWeaponSlot()
    {
        using var run = OnShip(SubShipType.Wonder);
        run.SteerTo(Collecting, w => Level(w) >= 2);
        run.Send("wait 1", "press space", "wait 1");                     // the screen has refreshed the HUD slots
        Assert.Equal(8, Regex.Matches(run.Screen(), "image Frame: WeaponSlot").Count);
    }

    [Fact]
    public void TimeCrawlerRunsTimeFaster()
    {
        using var run = OnShip(SubShipType.TimeCrawler);
        float t = Time(run.Send("wait 0.1"));
        Assert.InRange(Time(run.Send("wait 4")) - t, 4.9f, 5.1f);        // 4 s of play, 25 % faster
    }

    [Fact]
    public void DrifterStartsWithPhasingAndBlastShield()
    {
        using var run = OnShip(SubShipType.Drifter);
        string world = run.Send("wait 0.1");
        Assert.Equal(0, Kills(world, "BlastShield"));
        Assert.Equal(0, Kills(world, "Phasing"));
    }

    [Fact]
    public void ChallengerHasOneHealthDespiteTheShop()
    {
        using var run = OnShip(SubShipType.Challenger, Shop(ShopUpgradeType.ExtraHealth));
        Assert.Contains("health 1/1", run.Send("wait 0.1"));
    }

    [Fact]
    public void DestroyersGunFiresMissiles()
    {
        using var run = OnShip(SubShipType.Destroyer);
        var worlds = Enumerable.Range(0, 6).Select(_ => run.Send("wait 1")).ToArray();
        Assert.All(worlds, w => Assert.Contains("projectiles 0", w));   // no gun shots: GameObject missiles
        Assert.True(Kills(worlds[^1], "AutoAim") > Kills(worlds[0], "AutoAim"));
    }
}
