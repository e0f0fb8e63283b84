// The upgrade prefabs (UI_Manager.AllUpgrades): one per IdUpgrade the game has, the starters included.
// Every IdUpgrade but none is made by one class: ShootingProjectilesHandler serves AutoAim and Sniper; the classes
// no IdUpgrade names (Haste, ForceShield, IncreaseBombRadius, LazerBeam, QuatrogonalGun, Illusion, NinjaStars) stay out.
using System;

public static class Upgrades
{
    static ShipUpgrades[] _all;

    /// <summary>Built once per process, in IdUpgrade order.</summary>
    public static ShipUpgrades[] All() => _all ??= Array.ConvertAll(new Func<ShipUpgrades>[]
    {
        () => StarterWeapons.AutoAim().GetComponent<ShipUpgrades>(), UpgradePrefabs.Supercharge, UpgradePrefabs.QuadLazer,
        UpgradePrefabs.Orbiters, UpgradePrefabs.Slingshot, UpgradePrefabs.Sniper, UpgradePrefabs.BlastShield, UpgradePrefabs.ExplosiveTrail,
        UpgradePrefabs.Phasing, UpgradePrefabs.ClockGun, UpgradePrefabs.AlliedShip, UpgradePrefabs.Penetragon,
        () => StarterWeapons.LootMagnet().GetComponent<ShipUpgrades>(), UpgradePrefabs.FatBeam, UpgradePrefabs.SpiralProjectile,
        UpgradePrefabs.Boomerang, UpgradePrefabs.ProximityBlaster, UpgradePrefabs.BlackHoleTrail, UpgradePrefabs.SlowField,
    }, make => make());
}
