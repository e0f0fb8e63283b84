// Slow fields and phasing on the player booted in the test process: a destroyed mutated field leaves the enemy-death
// event, a ship inside two fields stays slowed when it leaves one, and phasing cut short by the end of the run gives the
// ship back its invulnerability, layer, speed and size. The weapons are added and disabled as the game itself does it.
using System.Linq;
using StandIn;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

[Collection(nameof(InProcess))]
public class FieldAndProjectileTests
{
    static GameObject Ship => SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip;

    /// <summary>Starts a run with a ship that enemies can't hit (they'd end it).</summary>
    static InProcess Run()
    {
        var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        Ship.GetComponent<PlayerHealth>().HiddenInvulnerabilityCounter++;
        return game;
    }

    [Fact]
    public void DestroyedMutatedFieldsLeaveTheEnemyDeathEvent()
    {
        using var game = Run();
        InProcess.Take<ShipUpgrades>(IdUpgrade.SlowField).Mutate();
        game.Wait(7.5f);                                   // the first field (dropped at 0, dead at 5) is gone, the second lives
        var listeners = SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnEnemyDied.Count(l => l.Target is SlowDownField);
        Assert.Equal(Engine.Live<SlowDownField>().Count(), listeners);
    }

    [Fact]
    public void AShipInTwoFieldsStaysSlowedWhenItLeavesOne()
    {
        using var game = Run();
        var spawner = InProcess.Take<ShipUpgrades>(IdUpgrade.SlowField);
        var at = Ship.transform.position + new Vector3(25f, 0f, 0f);    // out of the gun's reach
        spawner.transform.position = at;
        game.Wait(4.2f);                                    // a field every 4 s, each living 5 s: two overlap here
        var ecs = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;
        Entity enemy = ecs.SpawnEnemyShip(EnemyShipId.FollowerShip, at, quaternion.identity, false);
        game.Wait(0.3f);
        Assert.True(ecs.EntityManager.HasComponent<ECSForceFieldShipComponentData>(enemy));
        game.Wait(1.5f);                                    // the first field died and its exit ramp would be over
        Assert.True(ecs.EntityManager.HasComponent<ECSForceFieldShipComponentData>(enemy));
        Assert.Equal(ECSForceFieldShipComponentData.ForceFieldStateId.Enter, ecs.EntityManager.GetComponentData<ECSForceFieldShipComponentData>(enemy).Id);
    }

    [Fact]
    public void PhasingDisabledMidPhaseGivesTheShipBack()
    {
        using var game = Run();
        var health = Ship.GetComponent<PlayerHealth>();
        var ship = Ship.GetComponent<PlayerShip>();
        int hidden = health.HiddenInvulnerabilityCounter;
        float speed = ship.MovementSpeed;
        var scale = ship.OrientationTransform.localScale;
        var phasing = InProcess.Take<ShipUpgrades>(IdUpgrade.Phasing);
        for (int i = 0; i < 100 && health.HiddenInvulnerabilityCounter == hidden; i++) game.Wait(0.1f);   // a phase starts once the ship is not invulnerable
        game.Wait(1f);
        Assert.Equal(LayerMask.NameToLayer("Phasing"), Ship.layer);

        phasing.Disable();                                  // as the end of the run does
        game.Wait(1f);
        Assert.Equal(hidden, health.HiddenInvulnerabilityCounter);
        Assert.Equal(LayerMask.NameToLayer("Player"), Ship.layer);
        Assert.Equal(speed, ship.MovementSpeed);
        Assert.Equal(scale, ship.OrientationTransform.localScale);
    }
}
