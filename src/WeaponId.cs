/// <summary>
/// Weapon ids with None at 0. Values match IdUpgrade through Penetragon (12), then diverge because
/// this enum lacks LootMagnet and adds ActivatableBomb.
/// </summary>
public enum WeaponId
{
    None,
    AutoAim,
    Supercharge,
    QuadLazer,
    Orbiters,
    Slingshot,
    Sniper,
    BlastShield,
    ExplosiveTrail,
    Phasing,
    ClockGun,
    AlliedShip,
    Penetragon,
    FatBeam,
    SpiralProjectile,
    Boomerang,
    ProximityBlaster,
    ActivatableBomb,
    BlackHoleTrail,
    SlowField
}
