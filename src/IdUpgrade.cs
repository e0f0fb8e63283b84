/// <summary>
/// Upgrade identifiers; none is 0, and the enum has no Count entry.
/// </summary>
public enum IdUpgrade
{
    none,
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
    LootMagnet,
    FatBeam,
    SpiralProjectile,
    Boomerang,
    ProximityBlaster,
    BlackHoleTrail,
    SlowField
}
