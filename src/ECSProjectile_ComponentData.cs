/*
 * Per-projectile settings for lifetime, travel range, pass-through and kill limits, explosion on
 * death, pooled effects, sounds and fragment colours.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSProjectile_ComponentData : IComponentData
{
    /// <summary>
    /// The NonSerialized fields are runtime state rather than authored data, so they start at
    /// false, 0 or the zero vector.
    /// </summary>
    [NonSerialized]
    public bool Initialized;

    public float AutoDestroyTimer;

    public float MaxDistanceToTravel;
    public PoolingManager.PoolId DeathVFXPoolId;
    public PoolingManager.PoolId EnemyDiedVFXPoolId;

    [Space(15)]
    public bool CanPassThrough;
    public bool StayAliveAfterEmemyCollision;
    public bool DestroyAllCollisionEnemies;
    public int PassThoughMaxEnemiesToKill;
    [NonSerialized]
    public float DistanceTravel;
    [NonSerialized]
    public Vector3 SpawnPosition;

    public bool ExplodesOnDeath;
    public float ExplosionRadiusOnDeath;

    public WeaponId Weapon;
    public SoundFxId ReleaseSFX;
    public SoundFxId ShipDestroySFX;
    public SoundFxId ProjectileDestroySFX;

    public bool SpawnFragmentOnDestroy;

    public Color FragmentPrimaryColor;
    public Color FragmentEmissiveColor;
}
