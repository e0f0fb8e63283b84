// The upgrade prefabs of UI_Manager.AllUpgrades beside the starter ones: each weapon with the children, runtime
// prefabs and mutated parts its script reads. Every number is an invented tuning value: each weapon reaches enemies
// around the ship (the auto-aim sensor sees 15 units), each level and the evolution make a visible difference.
using System.Collections.Generic;
using UnityEngine;
using Pool = PoolingManager.PoolId;

public static partial class UpgradePrefabs
{
    /// <summary>Levels of every weapon here: two, then the evolution (the cards show "New", "lvl 1/2", then "Evolution"),
    /// so that a run's level-ups can max out six weapons and reach the credits and bomb cards.</summary>
    const int Levels = 3;

    static readonly Color Mutated = new Color(0.3f, 1f, 0.3f);

    public static ShipUpgrades Supercharge()
    {
        var w = Weapon<SuperCharge>(IdUpgrade.Supercharge, "Cooldown");
        var prep = Mesh(w.transform, "SuperchargePrep", Color.cyan, 1.5f).transform;
        prep.gameObject.SetActive(false);
        w.EffectDefaultRadius = 0.5f;
        // A blast every 4 s (8 % sooner per level) through a sphere growing to radius 6; the evolution reaches 9.
        return w.Set("_baseCooldown", 4f).Set("_decreasePercentage_Cooldown", 0.08f).Set("_mutationColor", Tint(Mutated))
            .Set("_evoRadius", 9f).Set("_radius", 6f).Set("_prepVFX", prep).Set("_damagingSphere", Node(w.transform, "DamagingSphere", scale: 0f))
            .Set("_preparation", Clip("SuperchargePreparation")).Set("_explosion", Clip("SuperchargeExplosion"));
    }

    public static ShipUpgrades QuadLazer()
    {
        var w = Weapon<QuadLaserRotator>(IdUpgrade.QuadLazer, "Range");
        var rotator = Node(w.transform, "Rotator");
        var scalers = new Transform[4];
        var sabers = new Quaranix_Laser_CustomController[4];
        var prep = new ParticleSystem[4];
        var initiators = new ProgressControlV3D[4];
        var lengths = new LaserLineV3D[4];
        var ends = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // Beam i grows along its scaler's X axis, from a point one unit out (times _lasersOffset) around the ship.
            var turn = Quaternion.Euler(0f, 90f * i, 0f);
            scalers[i] = Node(rotator, "Beam" + i, turn * Vector3.right, 0f);
            scalers[i].localRotation = turn;
            Node(scalers[i], "Hitbox", new Vector3(0.5f, 0f, 0f)); // child 0: the middle of the beam, where the box sits
            var saber = Node(rotator, "Saber" + i, turn * Vector3.right);
            saber.localRotation = turn * Quaternion.Euler(0f, 90f, 0f); // the saber draws along its forward axis
            sabers[i] = saber.gameObject.Add<Quaranix_Laser_CustomController>();
            sabers[i].Laser = saber.gameObject.Add<LineRenderer>();
            prep[i] = Fx(scalers[i], "Prep");
            initiators[i] = saber.gameObject.Add<ProgressControlV3D>();
            lengths[i] = saber.gameObject.Add<LaserLineV3D>();
            ends[i] = Node(saber, "EndPoint");
        }
        // Four beams of 5 units (10 % longer per level) sweep a full turn in 2 s every 2.5 s; the evolution sweeps two.
        return w.Set("_baseRange", 5f).Set("_increasePercentage_Range", 0.1f).Set("_evoTargetRotation", new Vector3(0f, 720f, 0f))
            .Set("_mutatedColor", Mutated).Set("_mutationGradient", Tint(Mutated)).Set("_cooldown", 2.5f).Set("_rotatingDuration", 2f)
            .Set("_targetRotation", new Vector3(0f, 360f, 0f)).Set("_beamScalers", scalers).Set("_beamPrepVFXs", prep)
            .Set("_laserInitiators", initiators).Set("_laserLengthControllers", lengths).Set("_endPointVFXs", ends).Set("_lightSabers", sabers)
            .Set("_rotator", rotator).Set("LazerLoopSound", Source(w.gameObject, "QuadLazerLoop")).Set("_activation", Clip("QuadLazerActivation"))
            .Set("LazerLoopSound2", Sfx("QuadLazerLoop"));
    }

    public static ShipUpgrades Orbiters()
    {
        var w = Weapon<Orbiters>(IdUpgrade.Orbiters, "Count");
        var satellite = Build.Prefab("Satellite");
        Mesh(satellite.transform, "Satellite", new Color(0.6f, 0.8f, 1f));
        // Two satellites 4 units out (one more per level) spin for 5 s every 2 s; the evolution spins two rings.
        return w.Set("_baseNumberOfSatellites", 2).Set("_increaseNumberOfSatellites", 1).Set("_mutationSpeedMultiplier", 1.8f)
            .Set("_specsRotators", new List<Orbiters.EvoRotatorSpecs>
            {
                new() { NumOfSats = 6, Radius = 3.5f, Size = 1f }, new() { NumOfSats = 8, Radius = 6.5f, Size = 1.3f },
            })
            .Set("_cooldown", 2f).Set("_duration", 5f).Set("_scalingDuration", 0.6f).Set("_rotationSpeed", 180f).Set("_satelliteRadius", 4f)
            .Set("_satelliteSize", 1f).Set("_satellitePrefab", satellite).Set("LoopSfx", Loop("OrbitersLoop"));
    }

    public static ShipUpgrades Slingshot()
    {
        var w = Weapon<SlingshotGun>(IdUpgrade.Slingshot, "Size");
        // The GameObject fields only tell the mutation apart (the shots are the library's entities).
        // A shot forms for 1.2 s where the ship was, grows with the distance flown, then flies back through 10 enemies.
        return w.Set("_baseMaxProjectileSize", 2.5f).Set("_increasePercetage_ProjectileSize", 0.1f).Set("_evoCooldown", 0.3f)
            .Set("_mutationProjectilePrefab", Build.Prefab("SlingshotShotMutation")).Set("_mutationHoldingGradient", Tint(Mutated))
            .Set("_aimingDuration", 1.2f).Set("_holdingDuration", 0.4f).Set("_cooldown", 1.5f).Set("_minimumProjectileSize", 1f)
            .Set("_penetratingProjectilePrefab", Build.Prefab("SlingshotShot")).Set("_projectileDistanceTravelledLimit", 80f)
            .Set("_projectileLifeSpan", 4f).Set("_numberOfPenetratingEnemies", 10).Set("_lineRenderer", w.gameObject.Add<LineRenderer>())
            .Set("_projectileSpeed", 25f).Set("_holdingGradient", Tint(Color.yellow))
            .Set("_forming2", Sfx("SlingshotForming")).Set("_locked2", Sfx("SlingshotLocked")).Set("_shoot2", Sfx("SlingshotShoot"));
    }

    public static ShipUpgrades Sniper()
    {
        var w = Weapon<ShootingProjectilesHandler>(IdUpgrade.Sniper, "FireRate");
        w.ProjectilePrefab = Build.Prefab("SniperShot");
        // A piercing shot at the farthest enemy in sight every 1.6 s (8 % faster per level); the evolution fires pairs.
        return w.Set("_baseFireRate", 1.6f).Set("_burstInterval", 0.15f).Set("_numOfProjectiles", 2)
            .Set("_mutatedProjectilePrefab", Build.Prefab("SniperShotMutation")).Set("_aimingStyle", ShootingProjectilesHandler.AimingStyle.FarthestAutoAim)
            .Set("_launchRadius", 0.8f).Set("_decreasePercentage_Firerate", 0.08f).Set("_splitMutatedSniperAfterDistanceTraveled", 6f)
            .Set("_angleOfSpawnsOfMutatedSniper", 35f).Set("_shoot", Sfx("SniperShoot")).Set("_projectileSpeed", 45f);
    }

    public static ShipUpgrades BlastShield()
    {
        var w = Weapon<BlastShield>(IdUpgrade.BlastShield, "Regen");
        var explosion = Fx(w.transform, "ExplosionVFX");
        explosion.gameObject.SetActive(false);
        var shield = Node(w.transform, "ShieldVFX");
        Fx(Node(shield, "Bubble"), "Particles"); // child(0).child(0): the particles the mutation recolours
        Mesh(shield, "Shield", new Color(0.4f, 0.7f, 1f), 1.8f);
        // One charge absorbs a hit and blasts radius 7 (11 mutated); it comes back after 12 s (10 % sooner per level).
        return w.Set("_baseRegenerateDuration", 12f).Set("_radiusExplosion", 7f).Set("_mutationExplosionRadius", 11f).Set("_maxShieldHealth", 1)
            .Set("_explosionVFX", explosion.transform).Set("_shieldVFX", shield).Set("_decreasePercentage_RegenDuration", 0.1f)
            .Set("_explosionSphereRenderer", explosion.GetComponent<ParticleSystemRenderer>())
            .Set("_shieldGained", Clip("ShieldGained")).Set("_explosion", Clip("ShieldExplosion"));
    }

    public static ShipUpgrades ExplosiveTrail()
    {
        var w = Weapon<BombTrailSpawner>(IdUpgrade.ExplosiveTrail, "Cooldown");
        var bomb = Build.Prefab("TimerBomb");
        var center = Node(bomb.transform, "Center");
        bomb.Add<GridColorEffectManager>().Data = new GridColorEffect { Color = new Color(1f, 0.4f, 0.2f), Intensity = 0.8f };
        bomb.Add<TimerBomb>().Set("_radiusVFX", Fx(bomb.transform, "Radius")).Set("_center", center)
            .Set("_model", Mesh(center, "TimerBomb", new Color(1f, 0.4f, 0.2f), 0.8f));
        // A bomb every 2.5 s (8 % sooner per level) blows up 1.5 s later in radius 5; the evolution's radius is 7.5.
        return w.Set("_baseCooldown", 2.5f).Set("_evoExplosionRadius", 7.5f).Set("_trailPrefab", bomb).Set("_explosionRadius", 5f)
            .Set("_timeUntilDetonation", 1.5f).Set("_decreasePercentage_Cooldown", 0.08f)
            .Set("Explosion", Sfx("BombExplosion")).Set("BombDropped", Sfx("BombDropped"));
    }

    public static ShipUpgrades Phasing()
    {
        var w = Weapon<WeaponizedPhasing>(IdUpgrade.Phasing, "Duration");
        var center = Node(w.transform, "Center");
        // Every 6 s the ship phases for 4 s (10 % longer per level): grown 1.6 times (2.5 evolved), 20 % faster,
        // passing through enemies and destroying those it touches.
        return w.Set("_basePhasingDuration", 4f).Set("_increasePercentage_PhasingDuration", 0.1f).Set("_evoShipSizeWhilePhased", 2.5f)
            .Set("_mutationSpeedMuItiplierWhilePhased", 1.6f).Set("_cooldown", 6f).Set("_center", center).Set("_speedingVfx", Fx(center, "Speeding"))
            .Set("_phasedMutatedColor", Mutated).Set("_playerShipSizeWhilePhased", 1.6f).Set("_playerSpeedModifierWhilePhased", 1.2f)
            .Set("_preExpireDuration", 1f).Set("_phasedColor", new Color(0.5f, 0.5f, 1f)).Set("_startingPhasingColliderRadius", 1f)
            .Set("_activating2", Sfx("PhasingOn")).Set("_deactivating2", Sfx("PhasingOff"));
    }

    public static ShipUpgrades ClockGun()
    {
        var w = Weapon<ClockGun>(IdUpgrade.ClockGun, "Cooldown");
        var trail = Build.Prefab("ClockgunTrail");
        trail.Add<FollowEntity>();
        trail.Add<TrailRenderer>();
        // A clockwise ring of 12 shots at 20 units/s every 3 s (8 % sooner per level); the evolution fires 24 every 1.5 s.
        return w.Set("_baseCooldown", 3f).Set("_spawnPositionOffset", 2f).Set("_projectileSpeed", 10f).Set("_evoNumberOfProjectiles", 24)
            .Set("_evoCooldown", 1.5f).Set("_evoFirerate", 0.02f).Set("_mutationProjectile", Build.Prefab("ClockgunShotMutation"))
            .Set("_projectilePrefab", Build.Prefab("ClockgunShot")).Set("_firerate", 0.05f).Set("_numberOfProjectiles", 12)
            .Set("TrailRendererPrefab", trail).Set("_trailLifespan", 0.3f).Set("_decreasePercentage_Cooldown", 0.08f).Set("_shoot", Sfx("ClockgunShoot", 0.1f));
    }

    public static ShipUpgrades AlliedShip()
    {
        var w = Weapon<AlliedShip>(IdUpgrade.AlliedShip, "Targets");
        var model = Node(w.transform, "AlliedShipModel");
        Mesh(model, "AlliedShip", new Color(0.3f, 0.9f, 1f), 0.8f);
        var sonar = Node(model, "Sonar");
        Mesh(sonar, "Sonar", new Color(0.3f, 0.9f, 1f, 0.3f)).transform.localPosition = new Vector3(0.5f, 0f, 0f);
        // An ally flying 4-8 units from the ship scans radius 12 for 1 s, then fires a missile at 3 enemies (2 more per
        // level) every 3 s; the evolution fires at 12 every 1.5 s without scanning, and mutated missiles blast wider.
        return w.Set("_baseNumberOfEnemiesToShoot", 3).Set("_increaseNumberOfEnemiesToShoot", 2).Set("_evoCooldown", 1.5f)
            .Set("_evoAimDuration", 0f).Set("_evoEnemiesToShoot", 12).Set("_evoRadiusMultiplier", 1.3f).Set("_explosionRadiusMutated", 3.5f)
            .Set("_missilePrefab", Missile("AlliedMissile", WeaponId.AlliedShip, new Color(0.3f, 0.9f, 1f))).Set("_sonar", sonar).Set("_model", model)
            .Set("_cooldown", 3f).Set("_radiusAiming", 12f).Set("_minDistanceFromPlayer", 4f).Set("_maxDistanceFromPlayer", 8f)
            .Set("_movingToDesignatedPosDuration", 0.6f).Set("_deploymentDuration", 0.6f).Set("_teleportDeploymentDuration", 0.4f)
            .Set("_movementSpeed", 12f).Set("_acceleration", 20f).Set("_speedModifierWhileAiming", 0.5f).Set("_rotatingSpeed", 4f)
            .Set("_aimingDuration", 1f).Set("_firerate", 0.15f).Set("_explosionRadius", 1.5f).Set("_hasExplosionVfx", true)
            .Set("_appearing", Clip("AlliedShipAppearing")).Set("_aimingFX", Sfx("AlliedShipAiming")).Set("_shoot", Clip("AlliedShipShoot"))
            .Set("Shoot2Sfx", Sfx("AlliedShipShoot"));
    }

    /// <summary>A homing missile (AlliedShip's, Destroyer's main gun): steers to its target and blasts there; kills count
    /// for the given weapon.</summary>
    public static GameObject Missile(string name, WeaponId weapon, Color color)
    {
        var go = Build.Prefab(name);
        var mesh = Mesh(go.transform, name, color, 0.4f);
        go.Add<TrailRenderer>().time = 0.3f;
        go.Add<Missile>().Set("_damageToEnemy", new DamageInfo(1, true, weapon)).Set("_maxRotationSpeed", 0.15f).Set("_maxMovementSpeed", 25f)
            .Set("_distanceFromTargetToExplode", 0.8f).Set("_accelerateDuration_Rotation", 0.5f).Set("_accelerateDuration_Speed", 0.4f)
            .Set("_mesh", mesh).Set("_defaultExplosionVfxId", Pool.Explosion_Pro_Yellow).Set("_mutated", Tint(Mutated));
        return go;
    }

    public static ShipUpgrades Penetragon()
    {
        var w = Weapon<Penetragon>(IdUpgrade.Penetragon, "Size");
        var blade = Build.Prefab("PenetragonBlade");
        var center = Node(blade.transform, "Center");
        Mesh(center, "Penetragon", new Color(1f, 0.5f, 0.9f), 1.2f);
        var extension = Mesh(blade.transform, "PenetragonExtension", Mutated, 0.8f).gameObject;
        extension.transform.localPosition = Vector3.forward;
        extension.SetActive(false);
        // A blade circling 4 units from the ship rushes the closest enemy at up to 18 units/s and cuts through; it grows
        // 20 % per level and the evolution adds a second blade.
        blade.Add<Penetragon_Autonomous>().Set("_maxRotationSpeed", 4f).Set("_maxMovementSpeed", 18f).Set("_extension", extension)
            .Set("_collider", Node(blade.transform, "Collider")).Set("_center", center).Set("_acceleration", 20f).Set("_accelerationRot", 6f)
            .Set("_distanceFromTargetToStartSearching", 1f).Set("_deceleration", 25f).Set("_decelerationRot", 6f)
            .Set("_minimumSpeedToChangeState", 3f).Set("_dummyTargetRadiusFromPlayer", 4f).Set("_dummyTargetRotationSpeed", 90f)
            .Set("_appearing", Clip("PenetragonAppearing"));
        return w.Set("_baseSize", 1f).Set("_increaseSizePercentage", 0.2f).Set("_autonomousPenetragonPrefab", blade)
            .Set("_appearing", Clip("PenetragonAppearing"));
    }

    public static ShipUpgrades FatBeam()
    {
        var w = Weapon<FatBeam>(IdUpgrade.FatBeam, "Cooldown");
        var direction = Node(w.transform, "Direction");
        var scaler = Node(direction, "Scaler", scale: 0f);
        Node(scaler, "Hitbox", new Vector3(0.5f, 0f, 0f)); // child 0: the middle of the beam, where the box sits
        var laser = Node(direction, "Laser");
        laser.gameObject.SetActive(false);
        var length = laser.gameObject.Add<LaserLineV3D>();
        laser.gameObject.Add<LineRenderer>();
        // Every 4 s (8 % sooner per level) a beam 14 units long and 2 wide (3.5 mutated) trails behind the moving ship
        // for 2 s; the evolution holds it 4 s.
        return w.Set("_baseCooldown", 4f).Set("_decreasePercentage_Cooldown", 0.08f).Set("_deployingAnimationPercentage", 0.3f)
            .Set("_evoDeployedDuration", 4f).Set("_evoDeployingAnimationPercentage", 0.2f).Set("_mutationThickness", 3.5f)
            .Set("_mutationColor", Mutated).Set("_scaler", scaler).Set("_direction", direction).Set("_prepVFXs", new[] { Fx(w.transform, "Prep") })
            .Set("_laserInitiator", laser.gameObject.Add<ProgressControlV3D>()).Set("_laserLengthController", length)
            .Set("_endPointVFX", Node(laser, "EndPoint").gameObject.Add<EndPointEffectControllerV3D>()).Set("_thickness", 2f).Set("_range", 14f)
            .Set("_preparationDuration", 0.6f).Set("_deployedDuration", 2f).Set("_dissolveDuration", 0.3f).Set("_aimingRotationSpeed", 120f)
            .Set("LazerLoopSound", Source(w.gameObject, "FatBeamLoop")).Set("_preparing2", Sfx("FatBeamPreparing"))
            .Set("LazerLoopSound2", Loop("FatBeamLoop"));
    }

    public static ShipUpgrades SpiralProjectile()
    {
        var w = Weapon<SpiralProjectileSpawner>(IdUpgrade.SpiralProjectile, "Trail");
        var shot = Build.Prefab("SpiralShot");
        var trail = shot.Add<TrailRenderer>();
        shot.Add<SpiralProjectile>().Set("_radiusSpeed", 0.6f).Set("_radiusAcceleration", 0.1f).Set("_speed", 240f)
            .Set("_particleSystem", Fx(shot.transform, "Sparks")).Set("_trailRenderer", trail).Set("_model", Mesh(shot.transform, "SpiralShot", new Color(1f, 0.8f, 0.3f), 0.6f))
            .Set("_mutatedWidthCurve", AnimationCurve.Constant(0f, 1f, 2f)).Set("_mutatedSize", 2f).Set("_mutatedGrad", Tint(Mutated));
        // Every 3 s a shot spirals out from where the ship was for 5 s (8 s evolved), leaving a damaging trail that lasts
        // 1 s (20 % longer per level; twice as wide mutated).
        return w.Set("_baseTrailLifeSpan", 1f).Set("_increasePercentage_trailLifespan", 0.2f).Set("_evoProjectileLifespan", 8f)
            .Set("_mutationSpeedMultiplier", 1.5f).Set("_cooldown", 3f).Set("_projectileLifespan", 5f).Set("_trailPrefab", shot)
            .Set("_shoot", new[] { Clip("SpiralShoot") });
    }

    public static ShipUpgrades Boomerang()
    {
        var w = Weapon<BoomerangSpawner>(IdUpgrade.Boomerang, "Cooldown");
        var boomerang = Build.Prefab("Boomerang");
        var center = Node(boomerang.transform, "Center");
        var scaler = Node(center, "Scaler", scale: 0f);
        Mesh(scaler, "Boomerang", new Color(1f, 0.9f, 0.4f));
        boomerang.Add<Boomerang>().Set("_center", center).Set("_scaler", scaler).Set("_scalers", new[] { scaler }).Set("_colliders", new Collider[0]);
        var specs = new Boomerang.Data
        {
            Size = 2f, MovementSpeed = 20f, MovingAwayDuration = 0.8f, ScaleUpDuration = 0.3f, DecelerationDuration = 0.4f,
            PauseBeforeReturnDuration = 0.1f, DecelerationEase = DG.Tweening.Ease.OutQuad, Acceleration = 30f,
            CloseEnoughThreshold = 3f, ReturnedThreshold = 1f, LocalRotationSpeed = 720f,
        };
        // A boomerang 2 units wide flies at the closest enemy and back every 2.5 s (8 % sooner per level); the evolution
        // throws a second one; mutated it is 3 wide and faster.
        return w.Set("_mutationSpecs", specs with { Size = 3f, MovementSpeed = 26f, LocalRotationSpeed = 1080f, ApplyMutationColor = true })
            .Set("_baseCooldown", 2.5f).Set("_boomerangPrefab", boomerang).Set("_startingSpecs", specs).Set("_decreasePercentage_Cooldown", 0.08f)
            .Set("ReleaseBoomeranSFX", Sfx("BoomerangRelease"));
    }

    public static ShipUpgrades ProximityBlaster()
    {
        var w = Weapon<ProximityBlaster>(IdUpgrade.ProximityBlaster, "Cooldown");
        // Bursts of 5 shots at enemies within 9 units, every 1.5 s (8 % sooner per level); the evolution fires 10.
        return w.Set("_baseCooldown", 1.5f).Set("_evoNumOfProjectiles", 10).Set("_mutationPrefab", Build.Prefab("ProximityShotMutation"))
            .Set("_detectionRadius", 9f).Set("_numberOfProjectilesToShoot", 5).Set("_projectileSpeed", 22f).Set("_burstAngle", 12f)
            .Set("_launchRadius", 0.8f).Set("_firerate", 0.06f).Set("_projectilePrefab", Build.Prefab("ProximityShot"))
            .Set("_decreasePercentage_Cooldown", 0.08f).Set("_shoot", Sfx("ProximityShoot", 0.1f));
    }

    public static ShipUpgrades BlackHoleTrail()
    {
        var w = Weapon<BlackHoleSpawner>(IdUpgrade.BlackHoleTrail, "Cooldown");
        var hole = Build.Prefab("BlackHole");
        hole.Add<BlackHole>().Set("_renderers", new Renderer[] { Mesh(hole.transform, "BlackHole", new Color(0.3f, 0f, 0.5f)) });
        // Every 5 s (8 % sooner per level) a hole grows to radius 4.5 (7 evolved) and pulls enemies in for 5 s (8 s
        // mutated), destroying those that reach its core.
        return w.Set("_baseCooldown", 5f).Set("_evoRadius", 7f).Set("_mutationLifespan", 8f).Set("_trailPrefab", hole)
            .Set("_specs", new BlackHole.Data { MaxRadius_GravityField = 4.5f, PullForce = 2.5f, CoreRadius = 1.5f, GrowDuration = 0.6f, Lifespan = 5f })
            .Set("_decreasePercentage_Cooldown", 0.08f).Set("_blackHoleDropped", Clip("BlackHoleDropped"));
    }

    public static ShipUpgrades SlowField()
    {
        var w = Weapon<SlowFieldSpawner>(IdUpgrade.SlowField, "Radius");
        var field = Build.Prefab("SlowField");
        field.Add<SlowDownField>().EffectDefaultRadius = 0.5f;
        // Every 4 s (2.5 s evolved) a field of radius 4 (10 % wider per level) slows enemies inside to 30 % for 5 s;
        // mutated it marks and destroys one of them every 0.7 s.
        return w.Set("_baseSpecs", new SlowDownField.Data
            {
                Radius = 4f, SlowDownMultiplier = 0.3f, AccelerationDuration = 0.4f, Lifespan = 5f, DyingDuration = 0.5f,
                MutationMarkDelay = 0.4f, MutationKillInterval = 0.3f,
            })
            .Set("_increasePercentage_Radius", 0.1f).Set("_evoCooldown", 2.5f).Set("_cooldown", 4f).Set("_trailPrefab", field)
            .Set("_slowFieldDropped", Sfx("SlowFieldDropped"));
    }

    // ------------------------------------------------------------------ building blocks

    /// <summary>The upgrade's own keys (StarterWeapons.Describe); the details name the stat its levels improve
    /// ("Upgrade.Stat.&lt;stat&gt;[.Desc]", shared by weapons that improve the same one).</summary>
    static T Weapon<T>(IdUpgrade id, string stat) where T : ShipUpgrades
    {
        var w = Build.Prefab(id.ToString()).Add<T>();
        StarterWeapons.Describe(w, id, TypeUpgrade.Weapon, Levels);
        w.DetailsTitle = new TextData("Upgrade.Stat." + stat, FontType.Primary);
        w.DetailsDescription = new TextData("Upgrade.Stat." + stat + ".Desc", FontType.Secondary);
        return w;
    }

    static Transform Node(Transform parent, string name, Vector3 position = default, float scale = 1f)
    {
        var t = Build.Go(name, parent, position).transform;
        t.localScale = Vector3.one * scale;
        return t;
    }

    static MeshRenderer Mesh(Transform parent, string name, Color color, float scale = 1f)
    {
        var model = EcsContent.Model(parent, name, color);
        model.transform.localScale = Vector3.one * scale;
        return model.GetComponent<MeshRenderer>();
    }

    static ParticleSystem Fx(Transform parent, string name)
    {
        var go = Build.Go(name, parent);
        go.Add<ParticleSystemRenderer>();
        return go.Add<ParticleSystem>();
    }

    static AudioClip Clip(string name) => StandIn.Art.Clip(name, 0.5f);

    /// <summary>A sound effect; `every` spaces repeats (ClockGun and ProximityBlaster play theirs each frame of a volley).</summary>
    static SoundFXEngineAudioClipData Sfx(string name, float every = 0f) =>
        new SoundFXEngineAudioClipData { Clips = new[] { Clip(name) }, MinimumTimeForNextPlay = every };

    static SoundFXEngineAudioClipLoopData Loop(string name) =>
        new SoundFXEngineAudioClipLoopData { Clips = new[] { StandIn.Art.Clip(name, 2f) }, FadeInDuration = 0.3f, FadeOutDuration = 0.3f };

    static AudioSource Source(GameObject go, string clip)
    {
        var source = go.Add<AudioSource>();
        source.clip = StandIn.Art.Clip(clip, 2f);
        source.loop = true;
        return source;
    }

    static Gradient Tint(Color color)
    {
        var g = new Gradient();
        g.SetKeys(new[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) }, g.alphaKeys);
        return g;
    }
}
