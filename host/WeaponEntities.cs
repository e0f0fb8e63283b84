// The weapons' entities in the prefab library: the trigger volumes that GameObject-bound weapons move
// (ECSManualEntity), the projectiles the guns spawn with their mutated versions, and the allied ship's target mark.
// Shapes are unit sizes the scripts scale at run time; the other numbers are invented tuning values.
using Unity.Physics;
using UnityEngine;
using static Categories;
using Pool = PoolingManager.PoolId;

public static class WeaponEntities
{
    public static void Add(ECSPrefabLibrary library)
    {
        StandIn.Layers.Define("Player", 8); // WeaponizedPhasing switches the ship's layer by name
        StandIn.Layers.Define("Phasing", 9);
        // Spheres of unit diameter: the scripts give the entity the diameter as its scale (localScale.x).
        library.SuperCharge = Trigger("SuperChargeSphere", 0.5f);
        library.Orbiter = Trigger("OrbiterSphere", 0.5f);
        library.BoomerangProjectile = Trigger("BoomerangSphere", 0.5f);
        library.Spiral = Trigger("SpiralSphere", 0.5f);
        library.Slowfield = Trigger("SlowfieldSphere", 0.5f);
        library.BlackHole = Trigger("BlackHoleSphere", 0.5f);
        library.BlastShield = Trigger("BlastShieldSphere", 0.5f); // no script reads it: BlastShield damages by a radius query
        library.Penetragon = Trigger("PenetragonSphere", 0.8f);   // scaled by the blade's size
        library.Phasing = Trigger("PhasingSphere", 1f);           // scaled by the phasing radius
        // While phasing, a solid sphere of the same size pushes enemies off the grown ship.
        library.PhasingCollision = Trigger("PhasingCollision", 1f, Categories.Player, Enemy, CollisionResponsePolicy.Collide);
        // Boxes resized every frame (ECSManagerSystem.ResizeBoxCollider) to the beams' scale.
        library.FatBeam = Trigger("FatBeamBox", 0.5f, box: true);
        library.QuadLazer = Trigger("QuadLazerBox", 0.5f, box: true);
        library.AlliedShipMark = Mark();

        (library.SniperProjectile, library.SniperProjectileMutation) = Shots("SniperProjectile", 0.3f, new ECSProjectile_ComponentData
        {
            AutoDestroyTimer = 2f, MaxDistanceToTravel = 60f, Weapon = WeaponId.Sniper, CanPassThrough = true,
            PassThoughMaxEnemiesToKill = 3, DeathVFXPoolId = Pool.HolyHit_Sniper,
        }, m => m with { DeathVFXPoolId = Pool.HolyHit_Green }); // the mutated shot splits in two (ShootingProjectilesHandler)
        // Life, range and the pierce count are set by SlingshotGun when it forms the shot.
        (library.SlingshotProjectile, library.SlingshotProjectileMutation) = Shots("SlingshotProjectile", 0.5f, new ECSProjectile_ComponentData
        {
            AutoDestroyTimer = 4f, MaxDistanceToTravel = 80f, Weapon = WeaponId.Slingshot, CanPassThrough = true,
            PassThoughMaxEnemiesToKill = 10, DeathVFXPoolId = Pool.Explosion_Pro_Yellow,
        }, m => m with { ExplodesOnDeath = true, ExplosionRadiusOnDeath = 4f, DeathVFXPoolId = Pool.Explosion_Pro_Green });
        (library.ClockgunProjectile, library.ClockgunProjectileMutation) = Shots("ClockgunProjectile", 0.3f, new ECSProjectile_ComponentData
        {
            AutoDestroyTimer = 1.5f, MaxDistanceToTravel = 40f, Weapon = WeaponId.ClockGun, PassThoughMaxEnemiesToKill = 1,
            DeathVFXPoolId = Pool.HolyHit_Clockgun,
        }, m => m with { CanPassThrough = true, PassThoughMaxEnemiesToKill = 3, DeathVFXPoolId = Pool.HolyHit_Green });
        (library.ProximityBlasterProjectile, library.ProximityBlasterProjectileMutation) = Shots("ProximityBlasterProjectile", 0.25f, new ECSProjectile_ComponentData
        {
            AutoDestroyTimer = 1f, MaxDistanceToTravel = 15f, Weapon = WeaponId.ProximityBlaster, PassThoughMaxEnemiesToKill = 1,
            DeathVFXPoolId = Pool.HolyHit_Proximity,
        }, m => m with { ExplodesOnDeath = true, ExplosionRadiusOnDeath = 2.5f, DeathVFXPoolId = Pool.Explosion_Simple_Green });
    }

    /// <summary>A projectile and its mutated version: green, with the changes the mutation makes.</summary>
    static (GameObject, GameObject) Shots(string name, float radius, ECSProjectile_ComponentData data, System.Func<ECSProjectile_ComponentData, ECSProjectile_ComponentData> mutate)
    {
        data.FragmentPrimaryColor = data.FragmentEmissiveColor = Color.white;
        return (EcsContent.Projectile(name, data, Color.white, radius), EcsContent.Projectile(name + "Mutation", mutate(data), Color.green, radius));
    }

    /// <summary>A static shape moved by its script; by default a weapon trigger that reports the enemies it touches.</summary>
    static GameObject Trigger(string name, float size, uint belongs = Weapon, uint collides = WeaponCollidesWith,
        CollisionResponsePolicy response = CollisionResponsePolicy.RaiseTriggerEvents, bool box = false)
    {
        var go = Build.Prefab(name);
        go.Add<ECSDestroy>();
        EcsContent.Shape(go, size, belongs, collides, response, box);
        go.Add<ECSTrigger>();
        return go;
    }

    /// <summary>The mark the allied ship parents to each enemy it targets: a model only, no physics.</summary>
    static GameObject Mark()
    {
        var go = Build.Prefab("AlliedShipMark");
        go.Add<ECSDestroy>();
        go.Add<MeshFilter>();
        go.Add<MeshRenderer>().sharedMaterial = StandIn.Art.Material("AlliedShipMark", new Color(1f, 0.3f, 0.2f));
        return go;
    }
}
