/*
 * Gathers Entity handles in one component, grouped by region into fragments, gameplay objects,
 * enemy ships, and projectiles and area effects, so each can be reached through a named field.
 * Because it is a struct of Entity fields only, any field left unassigned holds Entity.Null. The
 * Enemies fields carry the same names, in the same order, as the EnemyShipId values between None
 * and Count.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSPrefabLibraryComponentData : IComponentData
{
    #region Fragments
    /// <summary>
    /// Three fragment entities at decreasing resolution: default, low and very low.
    /// </summary>
    public Entity FragmentsDefault;
    public Entity FragmentsDefaultLowRes;
    public Entity FragmentsDefaultVeryLowRes;
    #endregion

    #region Gamplay
    public Entity TestShip;
    public Entity Credit;
    public Entity Experience;
    public Entity AlliedShipMark;

    public Entity PlayerShip;

    public Entity AutoAimCollisionSphere;
    public Entity ActivateBomb;
    public Entity SuperCharge;
    public Entity BoomerangProjectile;
    public Entity Orbiter;

    public Entity BlastShield;
    public Entity FatBeam;
    public Entity Penetragon;
    public Entity Spiral;
    public Entity Phasing;
    public Entity PhasingCollision;
    public Entity QuadLazer;

    #endregion

    #region Enemies
    public Entity FollowerShip;
    public Entity FastFollowerShip;
    public Entity AcceleratorShip;
    public Entity SplitterAcceleratorShip;
    public Entity ExploderLargeShip;
    public Entity ExploderShip;
    public Entity DasherShip;
    public Entity MultiDasherShip;
    public Entity RoamerPurpleStarShip;
    public Entity GridWalkerShip;
    public Entity GridWalkerFranticShip;
    public Entity RotatorShip;
    public Entity HopperShip;
    public Entity DirectionalWalkerShip;
    public Entity GeneratorShip;
    #endregion

    #region Projectiles & Aoes
    public Entity DestroyerMissile;

    /// <summary>
    /// From here to SlingshotProjectile, each projectile comes as a base entity paired with a
    /// matching ...Mutation entity.
    /// </summary>
    public Entity AutomAimProjectile;
    public Entity AutomAimProjectileMutation;

    public Entity ProximityBlasterProjectile;
    public Entity ProximityBlasterProjectileMutation;

    public Entity ClockgunProjectile;
    public Entity ClockgunProjectileMutation;

    public Entity SniperProjectile;
    public Entity SniperProjectileMutation;

    public Entity SlingshotProjectile;
    public Entity SlingshotProjectileMutation;

    public Entity BlackHole;

    public Entity Slowfield;
    #endregion
}
