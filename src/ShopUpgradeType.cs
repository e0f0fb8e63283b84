/// <summary>
/// Shop upgrade kinds. There is no None entry, so the default value is ActivateableBomb. Names
/// shared with WeaponId have different numbers here (Supercharge is 4 here but 2 there), so a
/// numeric cast between the two enums does not map names.
/// </summary>
public enum ShopUpgradeType
{
    ActivateableBomb,
    IncreaseInvulnerabilityDuration,
    ExtraHealth,
    IncreaseRerollAttempts,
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
    BlackHoleTrail,
    SlowField,
    EvoThreshold,
    PlayerSpeedModifier,
    EnemiesCursedSpeedModifier,
    LootMagnetExtraRange,
    BoostSpeedOnDamage,
    ExtraCredits,
    Trophy,
    LuckUp,
    PlayerMaxHealthModifier,
    PlayerHealthRegenFlat,
    DamageModifier
}
