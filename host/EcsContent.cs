// The baked ECS content: the prefab library sub-scene that the boot scene holds, with the player's body, every enemy
// kind, the starter weapon's projectiles, loot, fragments and the sensors. The helpers are public so that
// WeaponEntities (the other weapons' entities) builds its prefabs the same way.
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Kind = EnemyShipId;

public static class EcsContent
{
    /// <summary>Builds the authoring objects of the prefab library under the boot scene and bakes them (once).</summary>
    public static void BuildSubScene()
    {
        var root = Build.Go("EcsSubScene");
        root.Add<Unity.Scenes.SubScene>();
        root.SetActive(false); // authoring components get no lifecycle calls
        var library = Build.Go("ECSPrefabLibrary", root.transform).Add<ECSPrefabLibrary>();
        Fill(library);
        WeaponEntities.Add(library);
        StandIn.Baking.BakeSubScene(root);
        UnityEngine.Object.Destroy(root);
        World.DefaultGameObjectInjectionWorld.Update(); // fills ECSManagerSystem's copy of the library before any run
    }

    static void Fill(ECSPrefabLibrary library)
    {
        library.PlayerShip = PlayerBody();
        library.AutoAimCollisionSphere = Sensor("AutoAimCollisionSphere", 15f, Categories.Weapon, Categories.WeaponCollidesWith); // = AutoAimTargetingSystem._detectionRadius
        library.ActivateBomb = Sensor("PickupTrigger", 1.2f, Categories.Pickup, Categories.PickupCollidesWith);
        library.Experience = Loot("Experience", ECSLootType.Experience, new Color(0.3f, 1f, 0.4f));
        library.Credit = Loot("Credit", ECSLootType.Credit, new Color(1f, 0.85f, 0.2f));
        library.FragmentsDefault = Fragments("FragmentsDefault", 6);
        library.FragmentsDefaultLowRes = Fragments("FragmentsDefaultLowRes", 4);
        library.FragmentsDefaultVeryLowRes = Fragments("FragmentsDefaultVeryLowRes", 2);
        library.AutomAimProjectile = Projectile("AutomAimProjectile", AutoAimShot, Color.white, 0.35f);
        var mutated = AutoAimShot;
        mutated.DeathVFXPoolId = PoolingManager.PoolId.HolyHit_Green;
        library.AutomAimProjectileMutation = Projectile("AutomAimProjectileMutation", mutated, Color.green, 0.35f);
        foreach (var kind in Kinds) library.Set(kind.Id.ToString(), Enemy(kind));
    }

    /// <summary>Invented tuning: the auto-aim shot lives 2 s or 30 units and dies on its first enemy.</summary>
    static readonly ECSProjectile_ComponentData AutoAimShot = new ECSProjectile_ComponentData
    {
        AutoDestroyTimer = 2f, MaxDistanceToTravel = 30f, Weapon = WeaponId.AutoAim, PassThoughMaxEnemiesToKill = 1,
        DeathVFXPoolId = PoolingManager.PoolId.HolyHit_AutomAim, FragmentPrimaryColor = Color.white, FragmentEmissiveColor = Color.white,
    };

    // ------------------------------------------------------------------ building blocks

    /// <summary>A prefab root (cleared by ECSDestroy when a run ends) with a coloured model child.</summary>
    public static GameObject Prefab(string name, Color color, out GameObject model, Transform modelParent = null)
    {
        var root = Build.Prefab(name);
        root.Add<ECSDestroy>();
        model = Model(modelParent ?? root.transform, name, color);
        return root;
    }

    public static GameObject Model(Transform parent, string name, Color color)
    {
        var model = Build.Go("Model", parent);
        model.Add<MeshFilter>();
        model.Add<MeshRenderer>().sharedMaterial = StandIn.Art.Material(name, color);
        return model;
    }

    /// <summary>A sphere (or box of edge 2*size) shape: its categories and how it responds.</summary>
    public static PhysicsShapeAuthoring Shape(GameObject go, float size, uint belongs, uint collides, CollisionResponsePolicy response, bool box = false)
    {
        var shape = go.Add<PhysicsShapeAuthoring>();
        shape.ShapeType = box ? ShapeType.Box : ShapeType.Sphere;
        shape.Radius = size;
        shape.Size = Vector3.one * (2f * size);
        shape.BelongsTo = Categories.Tags(belongs);
        shape.CollidesWith = Categories.Tags(collides);
        shape.CollisionResponse = response;
        shape.Friction = new PhysicsMaterialCoefficient { Value = 0f, CombineMode = Unity.Physics.Material.CombinePolicy.Minimum };
        return shape;
    }

    /// <summary>A dynamic body with graphical smoothing (the game resets its buffers on spawn).</summary>
    public static PhysicsBodyAuthoring Body(GameObject go, float mass, float damping, bool smoothing = true)
    {
        var body = go.Add<PhysicsBodyAuthoring>();
        body.Mass = mass;
        body.LinearDamping = damping;
        body.AngularDamping = 5f;
        body.GravityFactor = 0f;
        body.Smoothing = smoothing ? BodySmoothing.Interpolation : BodySmoothing.None;
        return body;
    }

    static void LockRotation(GameObject go) =>
        go.Add<ECSInverseInertia>().Data = new ECSInverseInertiaComponentData { LockX = true, LockY = true, LockZ = true };

    /// <summary>Collision and trigger collectors (ECSCollisionSystem runs while one entity has both).</summary>
    public static void Collectors(GameObject go)
    {
        go.Add<ECSCollision>();
        go.Add<ECSTrigger>();
    }

    /// <summary>A trigger sphere moved by its script (ECSManualEntity): a static body that reports trigger events.</summary>
    public static GameObject Sensor(string name, float radius, uint belongs, uint collides)
    {
        var go = Build.Prefab(name);
        go.Add<ECSDestroy>();
        Shape(go, radius, belongs, collides, CollisionResponsePolicy.RaiseTriggerEvents);
        go.Add<ECSTrigger>();
        return go;
    }

    /// <summary>A solid projectile that reports collisions with enemies (ECSProjectileSystem reads its collectors).</summary>
    public static GameObject Projectile(string name, ECSProjectile_ComponentData data, Color color, float radius)
    {
        var go = Prefab(name, color, out var model);
        model.transform.localScale = Vector3.one * (radius * 2f);
        bool passThrough = data.CanPassThrough;
        Shape(go, radius, Categories.Weapon, Categories.WeaponCollidesWith,
            passThrough ? CollisionResponsePolicy.RaiseTriggerEvents : CollisionResponsePolicy.CollideRaiseCollisionEvents);
        Body(go, 0.1f, 0f);
        LockRotation(go);
        Collectors(go);
        var projectile = go.Add<ECSProjectile>();
        projectile.Data = data;
        projectile.MeshRefs = new[] { model };
        return go;
    }

    static GameObject PlayerBody()
    {
        var go = Build.Prefab("PlayerShipBody");
        go.Add<ECSDestroy>();
        // The filter is replaced at run time from ECSManager (PlayerShip.Awake); heavy, so enemies barely push it.
        Shape(go, 0.6f, Categories.Player, Categories.PlayerCollidesWith, CollisionResponsePolicy.CollideRaiseCollisionEvents);
        Body(go, 10f, 0f, smoothing: false);
        LockRotation(go);
        Collectors(go);
        return go;
    }

    /// <summary>Invented tuning: loot is picked up within 0.8 units and pulled at 1.6x the ship's speed.</summary>
    static GameObject Loot(string name, ECSLootType id, Color color)
    {
        var go = Prefab(name, color, out var model);
        model.transform.localScale = Vector3.one * 0.4f;
        go.Add<ECSLoot>().Data = new ECSLootComponentData { Id = id, Value = 1, PullSpeedMultiplier = 1.6f, AcceptableDistanceFromPlayerToGetPicked = 0.8f };
        return go;
    }

    /// <summary>Debris: a root that ECSAutoDestroy removes with its pieces; each piece (a direct child, as
    /// ECSFragmentManagerSystem walks the LinkedEntityGroup) is a small body that collides with nothing.</summary>
    static GameObject Fragments(string name, int pieces)
    {
        var root = Build.Prefab(name);
        root.Add<ECSDestroy>();
        root.Add<FragmentDebrisEffect>();
        root.Add<ECSAutoDestroy>().Data = new ECSAutoDestroyComponentData { Time = 3f };
        for (int i = 0; i < pieces; i++)
        {
            float angle = i * Mathf.PI * 2f / pieces;
            var piece = Model(root.transform, name + "Piece", Color.white);
            piece.name = "Piece" + i;
            piece.transform.localPosition = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 0.4f;
            piece.transform.localScale = Vector3.one * 0.3f;
            Shape(piece, 0.15f, Categories.Fragment, Categories.FragmentCollidesWith, CollisionResponsePolicy.None, box: true);
            Body(piece, 0.2f, 1.5f);
            piece.Add<ECSFragment>().Data = new ECSECSFragmentComponentData
            {
                MinTimeToStartScaleFade = 0.8f, MaxTimeToStartScaleFade = 1.5f, FadeScaleMinLength = 0.5f, FadeScaleMaxLength = 1f,
            };
        }
        return root;
    }

    // ------------------------------------------------------------------ enemies

    /// <summary>An enemy kind: its hit points, colour, body radius and movement authoring (with its options).</summary>
    sealed record EnemyKind(Kind Id, int Health, Color Color, float Radius, Action<GameObject> Movement,
        bool FacesPlayer = true, bool Spins = false, Action<GameObject, Transform, GameObject> Extra = null);

    static readonly Dictionary<Kind, GameObject> Enemies = new Dictionary<Kind, GameObject>();

    /// <summary>Invented tuning values, in the order of EnemyShipId (splitters and generators use kinds built before
    /// them). Speeds are units per second; the player flies at 10.</summary>
    static readonly EnemyKind[] Kinds =
    {
        new(Kind.FollowerShip, 1, new Color(1f, 0.25f, 0.25f), 0.6f, go => Follower(go, 3.5f, 4.5f)),
        new(Kind.FastFollowerShip, 1, new Color(1f, 0.55f, 0.1f), 0.5f, go => Follower(go, 6f, 7f)),
        new(Kind.AcceleratorShip, 2, new Color(1f, 0.9f, 0.2f), 0.6f, go => Accelerator(go)),
        new(Kind.SplitterAcceleratorShip, 3, new Color(0.9f, 0.7f, 0.1f), 0.9f, go => Accelerator(go), Extra: (go, orientation, _) =>
        {
            var splitter = go.Add<ECSSplitter>();
            splitter.Data = new ECSSplitterComponentData { ExplosionForceMin = 150f, ExplosionForceMax = 250f, ExplosionRadius = 4f, ReadyTimer = 0.6f };
            splitter.Spawn = Enemies[Kind.AcceleratorShip];
            splitter.TransformArray = new[] { Build.Go("PadLeft", orientation, new Vector3(-0.8f, 0f, -0.3f)), Build.Go("PadRight", orientation, new Vector3(0.8f, 0f, -0.3f)) };
        }),
        new(Kind.ExploderLargeShip, 3, new Color(1f, 0.2f, 0.8f), 1f, go => Follower(go, 2.5f, 3f), Spins: true, Extra: (go, _, spin) => Exploder(go, spin, 4f, 0.8f)),
        new(Kind.ExploderShip, 1, new Color(0.9f, 0.3f, 1f), 0.6f, go => Follower(go, 3.5f, 4f), Spins: true, Extra: (go, _, spin) => Exploder(go, spin, 2.5f, 0.6f)),
        new(Kind.DasherShip, 2, new Color(0.2f, 0.9f, 1f), 0.6f, go => Dasher(go, 2.5f, 3f, 4f, 10f, 2.5f, 1)),
        new(Kind.MultiDasherShip, 3, new Color(0.2f, 0.6f, 1f), 0.7f, go => Dasher(go, 2.5f, 3f, 3.5f, 12f, 3f, 3)),
        new(Kind.RoamerPurpleStarShip, 1, new Color(0.6f, 0.2f, 1f), 0.6f, go => go.Add<ECSRoamer>().Data = new ECSRoamer_ComponentData
        {
            MinMovementSpeed = 4f, MaxMovementSpeed = 5f, RandomRotationAngle = 1.5f, RandomRotationInterval = 1.5f, BoarderManeuverDuration = 1f,
        }, FacesPlayer: false, Spins: true),
        new(Kind.GridWalkerShip, 2, new Color(0.3f, 1f, 0.3f), 0.6f, go => GridWalker(go, 4f, 5f, 6f), FacesPlayer: false),
        new(Kind.GridWalkerFranticShip, 1, new Color(0.6f, 1f, 0.3f), 0.5f, go => GridWalker(go, 7f, 8f, 3f), FacesPlayer: false),
        new(Kind.RotatorShip, 2, new Color(0.3f, 0.4f, 1f), 0.6f, go => go.Add<ECSRotator>().Data = new ECSRotator_ComponentData
        {
            MinMovementSpeed = 6f, MaxMovementSpeed = 7f, Radius = 4f, FluctuationAmplitude = 1f, FluctuationFrequency = 2f, SpeedTowardsPlayer = 0.01f,
        }, FacesPlayer: false),
        new(Kind.HopperShip, 2, new Color(0.7f, 1f, 0.1f), 0.6f, go => Dasher(go, 1f, 1.5f, 9f, 30f, 1.2f, 1, dash: 0.25f, shake: 0.2f)),
        new(Kind.DirectionalWalkerShip, 1, new Color(0.9f, 0.9f, 0.9f), 0.5f, go => go.Add<ECSDirectionalWalker>().Data = new ECSDirectionalWalker_ComponentData
        {
            MinMovementSpeed = 6f, MaxMovementSpeed = 7f, Direction = Vector3.forward, // the wave sets the direction
        }, FacesPlayer: false),
        new(Kind.GeneratorShip, 6, new Color(0.1f, 0.9f, 0.8f), 1.1f, go => Follower(go, 1.5f, 2f), Extra: (go, _, _) =>
        {
            var generator = go.Add<ECSGenerator>();
            generator.Data = new ECSGeneratorComponentData
            {
                Min_NumberOfEnemiesToSpawn = 3, Max_NumberOfEnemiesToSpawn = 6, Min_SpawnDistance = 1.5f, Max_SpawnDistance = 3f,
                StandStillOnSpawnDuration = 0.5f, ExplosionForceMin = 150f, ExplosionForceMax = 250f, ExplosionRadius = 5f,
            };
            generator.Pool = new[] { Enemies[Kind.FollowerShip], Enemies[Kind.FastFollowerShip] };
        }),
    };

    /// <summary>Root: body, ship data, movement; Orientation child (turned toward the player by ECSShipOrientation
    /// where the root does not turn itself) holding the model, under a spinning child for spinning kinds.</summary>
    static GameObject Enemy(EnemyKind kind)
    {
        var root = Build.Prefab(kind.Id.ToString());
        root.Add<ECSDestroy>();
        var orientation = Build.Go("Orientation", root.transform);
        if (kind.FacesPlayer) orientation.Add<ECSShipOrientation>();
        var center = orientation;
        if (kind.Spins)
        {
            center = Build.Go("Spin", orientation.transform);
            center.Add<ECSTransformRotation>().Data = new ECSTransformRotationComponentData
            {
                AnglesSpeed = new Vector3(0f, 180f, 0f), RandomMultiplerPerAngleMin = Vector3.one, RandomMultiplerPerAngleMax = Vector3.one,
            };
        }
        var model = Model(center.transform, kind.Id.ToString(), kind.Color);
        model.transform.localScale = Vector3.one * (kind.Radius * 2f);

        Shape(root, kind.Radius, Categories.Enemy, Categories.EnemyCollidesWith, CollisionResponsePolicy.Collide);
        Body(root, 1f, 0.5f);
        LockRotation(root);
        var ship = root.Add<ECSEnemyShip>();
        ship.Data = new ECSEnemyShip_ComponentData
        {
            Health = kind.Health, PrimaryShipColor = kind.Color, EmmissiveShipColor = kind.Color * 1.5f,
            StandStillOnSpawnDuration = 1f, SpawnsFragmentsOnDeath = true, // invented: a one-second spawn animation
        };
        ship.MeshRefs = new[] { model.GetComponent<MeshRenderer>() };
        ship.OrientationCenter = orientation;
        ship.CenterRoot = center;
        root.Add<ECSGridColorEffect>().Data = new GridColorEffect { Radius = 3f, MinRadius = 0.5f, Color = kind.Color, Intensity = 0.6f };
        kind.Movement(root);
        kind.Extra?.Invoke(root, orientation.transform, center);
        Enemies[kind.Id] = root;
        return root;
    }

    static void Follower(GameObject go, float min, float max) =>
        go.Add<ECSFollower>().Data = new ECSFollower_ComponentData { MinMovementSpeed = min, MaxMovementSpeed = max };

    static void Accelerator(GameObject go) => go.Add<ECSAccelerator>().Data = new ECSAccelerator_ComponentData
    {
        CanAccelerate = true, Acceleration = 2.5f, NonAccelerationMovementSpeed = 2f, MinMovementSpeed = 6f, MaxMovementSpeed = 8f,
    };

    static void Dasher(GameObject go, float min, float max, float dashMultiplier, float range, float cooldown, int dashes, float dash = 0.4f, float shake = 0.5f) =>
        go.Add<ECSDasher>().Data = new ECSDasher_ComponentData
        {
            MinMovementSpeed = min, MaxMovementSpeed = max, DashingSpeedMultiplie = dashMultiplier, ActivationRange = range,
            DashingDuration = dash, MainCooldown = cooldown, ShakeDuration = shake, NumberOfDashes = dashes, BetweenDashesCooldown = 0.3f,
        };

    static void GridWalker(GameObject go, float min, float max, float leg) => go.Add<ECSGridWalker>().Data = new ECSGridWalker_ComponentData
    {
        MinMovementSpeed = min, MaxMovementSpeed = max, DistanceToTravelBeforeChangingDirection = leg,
        DistanceToStartRotatingTowardsNewDirection = leg * 0.8f, DistanceTravelledToStartRotation = leg * 0.8f, RotationalSpeed = 10f,
    };

    /// <summary>The spinning child stops (loses its rotation) while the exploder shakes.</summary>
    static void Exploder(GameObject go, GameObject spin, float radius, float shake)
    {
        var exploder = go.Add<ECSExploder>();
        exploder.Data = new ECSExploderComponentData { Radius = radius, ShakeDuration = shake };
        exploder.RotationCenter = spin;
    }
}
