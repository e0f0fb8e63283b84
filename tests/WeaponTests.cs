// Weapons and pickups of a run, each set up through the game's own objects on a quiet arena (the waves stopped and the
// enemies cleared, as the victory does): the bomb pickup goes off once, the boomerang without a target, the lasers'
// loop sound when the weapon is disabled mid-shot, and the Penetragon blade seeking again after a pass.
using System.Linq;
using UnityEngine;
using Xunit;

[Collection(nameof(InProcess))]
public class WeaponTests
{
    /// <summary>A run on the default ship, its waves stopped and its enemies cleared.</summary>
    static InProcess QuietRun()
    {
        var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        SingletonMonoBehaviour<WaveSpawner>.Instance.gameObject.SetActive(false);
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DestroyAllEnemyShips(false);
        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShipsECS.Clear();
        game.Wait(0.5f);
        return game;
    }

    [Fact]
    public void APickupActsOnceWhenTheShipEntersItsPhysicsTrigger()
    {
        using var game = QuietRun();
        var ship = SingletonMonoBehaviour<PlayerShip>.Instance;
        var health = ship.GetComponent<PlayerHealth>();
        var collider = ship.gameObject.AddComponent<SphereCollider>();
        GameObject Spawn(GameObject prefab) => UnityEngine.Object.Instantiate(prefab, ship.transform.position + new Vector3(20f, 0f, 0f), Quaternion.identity);
        var bomb = Spawn(SingletonMonoBehaviour<WaveSpawner>.Instance.BombLootPrefab);
        var heal = Spawn(StandIn.Engine.LiveAll<GainHealth>().Except(StandIn.Engine.Live<GainHealth>()).First().gameObject);
        int before = health.CurrentHealth;
        game.Wait(0.1f);
        // The engine reports the ship's collider entering each pickup's physics trigger.
        StandIn.Engine.SendMessage(bomb, "OnTriggerEnter", collider);
        StandIn.Engine.SendMessage(heal, "OnTriggerEnter", collider);
        game.Wait(0.3f);
        Assert.Equal(1, DG.Tweening.DOTween.Kill(bomb.transform)); // one shake before the blast, not one per frame
        Assert.Equal(before + 1, health.CurrentHealth);
        Assert.Equal(0, StandIn.Engine.ExceptionCount);
    }

    [Fact]
    public void WithNoTargetTheBoomerangFliesFromTheShipNotTowardTheOrigin()
    {
        using var game = QuietRun();
        game.Send("hold d 2", "wait 1");
        Vector3 ship = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        Assert.True(ship.x > 10f);
        UnityEngine.Random.InitState(7);
        InProcess.Take<BoomerangSpawner>(IdUpgrade.Boomerang);
        game.Wait(0.3f);
        Vector3 flown = StandIn.Engine.Live<Boomerang>().Single().transform.position - ship;
        Assert.True(flown.magnitude > 2f);
        Assert.True(Vector3.Angle(flown, -ship) > 10f, $"flew {flown} from {ship}");
        Assert.Equal(0, StandIn.Engine.ExceptionCount);
    }

    [Fact]
    public void DisablingTheLasersMidShotStopsTheirLoopSound()
    {
        using var game = QuietRun();
        var beam = InProcess.Take<FatBeam>(IdUpgrade.FatBeam);
        var quad = InProcess.Take<QuadLaserRotator>(IdUpgrade.QuadLazer);
        game.Wait(1.3f);                                              // both past their preparation, firing
        var loops = new[] { beam.GetComponent<AudioSource>(), quad.GetComponent<AudioSource>() };
        Assert.All(loops, loop => Assert.True(loop.isPlaying && loop.volume > 0f));
        beam.Disable();                                                // as the victory disables every upgrade
        quad.Disable();
        game.Wait(1f);
        Assert.All(loops, loop => Assert.False(loop.isPlaying, loop.gameObject.name));
        Assert.Equal(0, StandIn.Engine.ExceptionCount);
    }

    [Fact]
    public void ThePenetragonBladeSeeksAgainAfterPassingAnEnemyThatLives()
    {
        using var game = QuietRun();
        var ecs = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;
        var ship = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        var enemy = ecs.SpawnEnemyShip(EnemyShipId.FollowerShip, ship + new Vector3(0f, 0f, 10f), Unity.Mathematics.quaternion.identity, false);
        var data = ecs.EntityManager.GetComponentData<ECSEnemyShip_ComponentData>(enemy);
        data.Health = 100;                                             // outlives every hit of the test
        ecs.EntityManager.SetComponentData(enemy, data);
        ecs.EntityManager.SetComponentData(enemy, new ECSFollower_ComponentData { Initialized = true }); // stands still
        InProcess.Take<Penetragon>(IdUpgrade.Penetragon);
        game.Wait(0.1f);
        var blade = StandIn.Engine.Live<Penetragon_Autonomous>().Single().transform;
        float Speed() { Vector3 at = blade.position; game.Wait(0.1f); return (blade.position - at).magnitude / 0.1f; }
        var speeds = Enumerable.Range(0, 70).Select(_ => Speed()).ToList();
        int slowed = speeds.FindIndex(speeds.FindIndex(v => v > 15f), v => v < 4f); // rushed the enemy, passed it, slowed down
        Assert.True(slowed > 0, string.Join(" ", speeds));
        Assert.True(ecs.EnemyShipExists(enemy));
        Assert.Contains(speeds.Skip(slowed), v => v > 10f);             // and rushes again
        Assert.Equal(0, StandIn.Engine.ExceptionCount);
    }
}
