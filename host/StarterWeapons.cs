// The weapons every run starts with (children of PlayerShip, as CustomSessionStartManager's defaults name them):
// the auto-aim gun and the loot magnet. Prefabs, so UI_Manager.AllUpgrades can hold the same ones.
using UnityEngine;

public static class StarterWeapons
{
    static GameObject _autoAim, _lootMagnet;

    /// <summary>Invented tuning: a shot every 0.6 s (5 % faster per level) at 25 units/s toward the closest enemy;
    /// the evolution fires bursts of three.</summary>
    public static GameObject AutoAim()
    {
        if (_autoAim != null) return _autoAim;
        var go = Build.Prefab("AutoAim");
        var gun = go.Add<ShootingProjectilesHandler>();
        Describe(gun, IdUpgrade.AutoAim, TypeUpgrade.Weapon, 6);
        gun.Set("_baseFireRate", 0.6f).Set("_burstInterval", 0.1f).Set("_numOfProjectiles", 3)
            .Set("_aimingStyle", ShootingProjectilesHandler.AimingStyle.ClosestAutoAim).Set("_launchRadius", 0.8f)
            .Set("_decreasePercentage_Firerate", 0.05f).Set("_projectileSpeed", 25f)
            .Set("_shoot", new SoundFXEngineAudioClipData { Clips = new[] { StandIn.Art.Clip("AutoAimShoot", 0.2f) }, ShootVolumeAdjuster = 0.4f, MinPitch = 0.95f, MaxPitch = 1.05f });
        return _autoAim = go;
    }

    /// <summary>Invented tuning: loot within 4 units (times the level factor) is pulled in.</summary>
    public static GameObject LootMagnet()
    {
        if (_lootMagnet != null) return _lootMagnet;
        var go = Build.Prefab("LootMagnet");
        var magnet = go.Add<GeometrySurvivor_Upgrade_Magnet>();
        Describe(magnet, IdUpgrade.LootMagnet, TypeUpgrade.Passive, 5);
        magnet.BaseRange = 4f;
        magnet.PickupRangePerLevel = new[] { 1f, 1f, 1.25f, 1.5f, 1.75f, 2f }; // indexed by level 1..MaxUpgrades
        magnet.SphereColliderRef = Build.Go("PickupRange", go.transform).Add<SphereCollider>();
        magnet.SphereColliderRef.isTrigger = true;
        return _lootMagnet = go;
    }

    /// <summary>Id, type, level 1 of maxLevel, icon and the localization keys "Upgrade.&lt;Id&gt;[.Desc|.Details|.DetailsDesc|.Evo|.Mutation]".</summary>
    public static void Describe(ShipUpgrades upgrade, IdUpgrade id, TypeUpgrade type, int maxLevel)
    {
        string key = "Upgrade." + id;
        upgrade.ID = id;
        upgrade.UpgType = type;
        upgrade.UpgradeLevel = 1;
        upgrade.MaxUpgrades = maxLevel;
        upgrade.Icon = StandIn.Art.Sprite("Icon_" + id);
        upgrade.Title = new TextData(key, FontType.Primary);
        upgrade.Description = new TextData(key + ".Desc", FontType.Secondary);
        upgrade.DetailsTitle = new TextData(key + ".Details", FontType.Primary);
        upgrade.DetailsDescription = new TextData(key + ".DetailsDesc", FontType.Secondary);
        upgrade.EvoDetails = new TextData(key + ".Evo", FontType.Secondary);
        upgrade.MutationDescription = new TextData(key + ".Mutation", FontType.Secondary);
    }
}
