// The player ship, enemy ships and the effect pools, set up through the game's own objects in a run played in process:
// pad-only play (no keyboard) moves the ship, an enemy ship hit twice as it dies
// dies once, patrollers given one waypoint array keep it as it is, and a pool whose id lies beyond the pool count plays.
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static PlayerSession;

[Collection(nameof(InProcess))]
public class ShipAndWaveTests
{
    [Fact]
    public void WithNoKeyboardThePadMovesTheShip()
    {
        using var game = new InProcess();
        game.Send(StartRun);
        typeof(Keyboard).GetProperty(nameof(Keyboard.current)).SetValue(null, null); // no keyboard connected
        int exceptions = Engine.ExceptionCount;
        float z0 = LiveRun.Position(game.Send("pad connect"), "player").z;

        float z1 = LiveRun.Position(game.Send("pad stick 0 1", "wait 1", "pad stick 0 0"), "player").z;
        Assert.InRange(z1 - z0, 6f, 11f);
        Assert.Equal(exceptions, Engine.ExceptionCount);
    }

    [Fact]
    public void AnEnemyShipHitTwiceAsItDiesDiesOnce()
    {
        using var game = new InProcess();
        game.Send(StartRun);
        var spawner = SingletonMonoBehaviour<WaveSpawner>.Instance;
        var ship = new GameObject("Enemy").AddComponent<EnemyShip>();
        ship.gameObject.AddComponent<GridColorEffectManager>();
        ship.IsFullyActivated = true;
        int dead = spawner.DeadEnemiesCounter, died = 0;
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnEnemyDied.Add(e => died += e == ship ? 1 : 0);

        var shot = new DamageInfo(1, false, WeaponId.AutoAim);
        ship.TakeDamage(shot);
        ship.TakeDamage(shot); // a second shot in the same frame
        game.Wait(0.1f);

        Assert.Equal(1, died);
        Assert.Equal(dead + 1, spawner.DeadEnemiesCounter);
    }

    [Fact]
    public void PatrollersGivenOneWaypointArrayEachPatrolAroundThemselves()
    {
        using var game = new InProcess();
        game.Send(StartRun);
        var waypoints = new[] { Vector3.zero, Vector3.forward * 5 };
        var positions = new[] { new Vector3(20, 0, 0), new Vector3(0, 0, 20) };
        var patrollers = positions.Select(at =>
        {
            var go = new GameObject("Patroller");
            go.transform.position = at;
            go.AddComponent<EnemyShip>();
            var patroller = go.AddComponent<Patroller>();
            patroller.SetSpecs(PatrolMode.localLinear, waypoints, 10f); // as a spawner passes them
            return patroller;
        }).ToArray();
        game.Wait(0.1f);

        Assert.Equal(new[] { Vector3.zero, Vector3.forward * 5 }, waypoints);
        for (int i = 0; i < positions.Length; i++) Assert.Equal(positions[i] + Vector3.forward * 5, patrollers[i].CustomTargetToLookAt);
    }

    [Fact]
    public void APoolWhoseIdIsPastThePoolCountPlays()
    {
        using var game = new InProcess();
        game.Wait(5);
        var go = new GameObject("PoolingManager");
        go.SetActive(false);
        go.AddComponent<PoolingManager>().Set("Pools", new[]
        {
            new PoolingManager.PoolData { Prefab = Build.Prefab("VFX_Yellow"), Id = PoolingManager.PoolId.Explosion_Simple_Yellow, PoolSize = 1 },
        });
        go.SetActive(true);

        var played = PoolingManager.Instance.Play(PoolingManager.PoolId.Explosion_Simple_Yellow, Vector3.one, Quaternion.identity, Vector3.one);

        Assert.NotNull(played);
        Assert.True(played.Instance.activeSelf);
    }
}
