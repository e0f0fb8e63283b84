// The "Game" scene: a run. Creation order is update order: SessionManager first (its Start makes the session that
// PlayerUpgradesHandler.Start registers the starter weapons in), GamepadGame before PlayerShip (the ship consumes the
// stick direction GamepadGame writes each frame).
using System.Collections.Generic;
using DG.Tweening;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Events;

public static class GameScene
{
    /// <summary>Invented tuning: the arena's size (GeometrySurvivor_Border) in units.</summary>
    const int ArenaSize = 100;

    public static void Build()
    {
        var session = Go("SessionManager").Add<SessionManager>();
        var cameraSetup = Go("SceneCameraSetup", session.transform);
        cameraSetup.transform.rotation = Quaternion.Euler(90f, 0f, 0f); // the following camera looks straight down
        session.Set("_sceneCameraSetup", cameraSetup.transform);
        Go("GeometrySurvivorsEvents").Add<GeometrySurvivorsEvents>();
        Go("GameSpeed").Add<GameSpeed>();
        Arena();
        GameUi.Build();
        Go("GamepadGame").Add<GamepadGame>();
        var ship = PlayerShip();

        var spawner = Go("WaveSpawner").Add<WaveSpawner>();
        spawner.TimeIntervalBetweenWaves = Waves.Interval;
        spawner.Waves = Waves.Build(spawner.transform);
        spawner.PlayerShip = ship;
        spawner.EnemyHolder = Go("EnemyHolder").transform;
        spawner.EnemyDebrisHolder = Go("EnemyDebrisHolder").transform;
        spawner.OnWaveChange = new UnityEvent<int>();
        spawner.ExperiencePrefab = LootRef("ExperienceLoot");
        spawner.BombLootPrefab = Pickup<ActivatableBomb>("BombPickup");

        var loot = Go("LootManager").Add<LootManager>();
        loot.LootHolder = Go("LootHolder").transform;
        loot.ExperienceLootRef = LootRef("ExperienceLoot");
        loot.CreditLootRef = LootRef("CreditLoot");
        loot.Set("_spawnSpecs", LootSpecs(spawner.Waves.Length, loot));
        Go("ECSLootManager").Add<ECSLootManager>();

        // Invented tuning: 6 to 8 mutations between 0:30 and 9:00, at least 10 s inside their share of that time, so the
        // first comes by 1:45, in the second wave.
        Go("MutationSpawner").Add<MutationSpawner>().Set("_mutationPrefab", MutationPickup())
            .Set("_startTimestamp", new Vector2Int(0, 30)).Set("_endTimestamp", new Vector2Int(9, 0))
            .Set("_minNumberOfMutations", 6).Set("_maxNumberOfMutations", 8).Set("_marginOfEachSpawnSectionInSec", 10f);

        var music = Go("AudioSoundtrack").Add<AudioSoundtrack>();
        music.FirstTimeTrack = new[] { StandIn.Art.Clip("GameTrackIntro", 150f) };
        music.GameTracks = new[] { StandIn.Art.Clip("GameTrackA", 180f), StandIn.Art.Clip("GameTrackB", 200f) }; // two: a new track differs from the last
        music.ShortTracks = new AudioClip[0];
        var gpu = Go("GPUInstancing").Add<GPUInstancing>();
        gpu.Experience = new GPUInstancing.GPUGroupData { MeshRef = new Mesh(), MaterialRef = StandIn.Art.Material("ExperienceInstanced", Color.green) };
        gpu.Credit = new GPUInstancing.GPUGroupData { MeshRef = new Mesh(), MaterialRef = StandIn.Art.Material("CreditInstanced", Color.yellow) };
        Go("VictoryManager").Add<VictoryManager>().DisableUpgradeDuration = 1f; // invented: weapons fade out for a second
    }

    static GameObject Go(string name, Transform parent = null, Vector3 position = default) => global::Build.Go(name, parent, position);

    /// <summary>Border walls (GeometrySurvivor_Border, placed by its Adjust), the grid under the arena and the stars,
    /// and the walls' static bodies (baked, cleared with the run by ECSDestroy) that keep the ship inside.</summary>
    static void Arena()
    {
        var border = Go("Border").Add<GeometrySurvivor_Border>();
        border.Width = border.Height = ArenaSize;
        border.Left = Go("Left", border.transform).transform;
        border.Right = Go("Right", border.transform).transform;
        border.Top = Go("Top", border.transform).transform;
        border.Bottom = Go("Bottom", border.transform).transform;

        var grid = Go("BackgroundGrid", null, new Vector3(0f, -0.5f, 0f)).Add<GridSurvivors_BackgroundGrid>();
        grid.MeshFilterRef = grid.gameObject.Add<MeshFilter>();
        grid.MeshRendererRef = grid.gameObject.Add<MeshRenderer>();
        grid.MeshRendererRef.sharedMaterial = StandIn.Art.Material("Grid", Color.white);
        grid.DistanceBetweenVertices = new float2(4f, 4f); // invented: a coarse grid keeps the colour job cheap
        grid.DeathEffect = new GridColorEffect { Radius = 4f, MinRadius = 0.5f };
        grid.Set("disableUpdate_debug", false);
        border.GridRef = grid;
        border.Adjust();

        var stars = Go("Starfield").Add<GridSurvivors_Starfield>();
        stars.MeshFilterRef = stars.gameObject.Add<MeshFilter>();
        stars.Min = new Vector3(-80f, -20f, -80f);
        stars.Max = new Vector3(80f, -5f, 80f);
        stars.Amount = 300;
        stars.MinScale = 0.05f;
        stars.MaxScale = 0.25f;

        var walls = Go("ArenaWalls");
        walls.Add<Unity.Scenes.SubScene>();
        walls.SetActive(false);
        float half = ArenaSize / 2 + 1f, length = ArenaSize + 4f;
        foreach (var (name, position, size) in new[]
        {
            ("WallLeft", new Vector3(-half, 0f, 0f), new Vector3(2f, 4f, length)), ("WallRight", new Vector3(half, 0f, 0f), new Vector3(2f, 4f, length)),
            ("WallTop", new Vector3(0f, 0f, half), new Vector3(length, 4f, 2f)), ("WallBottom", new Vector3(0f, 0f, -half), new Vector3(length, 4f, 2f)),
        })
        {
            var wall = Go(name, walls.transform, position);
            wall.Add<ECSDestroy>();
            EcsContent.Shape(wall, 1f, Categories.Wall, Categories.WallCollidesWith, CollisionResponsePolicy.Collide, box: true).Size = size;
        }
        StandIn.Baking.BakeSubScene(walls);
        Object.Destroy(walls);
    }

    /// <summary>The ship: its ECS body comes from the prefab library; the starter weapons are its children.
    /// Invented tuning: 3 hit points, 10 units/s, 1 s of invulnerability after a hit (shop level 0).</summary>
    static GameObject PlayerShip()
    {
        var go = Go("PlayerShip");
        var ship = go.Add<PlayerShip>();
        ship.MovementSpeed = 10f;
        ship.AccelerationSpeed = 4f;
        ship.OrientationTransform = Go("Orientation", go.transform).transform;
        ship.ProjectileHolder = Go("ProjectileHolder").transform;
        var health = go.Add<PlayerHealth>();
        health.CurrentHealth = health.MaxHealth = 3;
        var halo = Go("InvulnerabilityHalo", go.transform);
        halo.SetActive(false);
        health.Set("_invulnerabilityHalo", halo).Set("_haloTrembleInterval", 0.1f).Set("_haloTrembleDuration", 0.4f)
            .Set("_cameraShakeAmount", 1.5f).Set("_cameraShakeDuration", 0.3f).Set("_upgradeInvulnerabilityDuration", 1f);
        go.Add<PlayerUpgradesHandler>();
        go.Add<AutoAimTargetingSystem>().Set("_radiusVisualizer", Go("AutoAimRange", go.transform)).Set("_detectionRadius", 15f);
        go.Add<GridColorEffectManager>().Data = new GridColorEffect { Radius = 5f, MinRadius = 1f, Color = Color.cyan };
        Object.Instantiate(StarterWeapons.AutoAim(), go.transform).name = "AutoAim";
        Object.Instantiate(StarterWeapons.LootMagnet(), go.transform).name = "LootMagnet";
        return go;
    }

    static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

    static GameObject Cached(string name, System.Func<GameObject> make) =>
        Prefabs.TryGetValue(name, out var prefab) ? prefab : Prefabs[name] = make();

    /// <summary>The XP and credit markers the loot table names (LootManager hands them to ECSLootManager).</summary>
    static GameObject LootRef(string name) => Cached(name, () => global::Build.Prefab(name));

    /// <summary>A pickup (Activateable) with a model; its trigger entity is the library's ActivateBomb.</summary>
    static GameObject Pickup<T>(string name) where T : Activateable => Cached(name, () =>
    {
        var prefab = global::Build.Prefab(name);
        EcsContent.Model(prefab.transform, name, Color.white);
        var pickup = prefab.Add<T>();
        pickup.ActivateSfx = new[] { StandIn.Art.Clip(name + "Sfx", 0.5f) };
        if (pickup is ActivatableBomb bomb)
        {
            bomb.RingNaturalRadius = 1f;
            bomb.SphereRadius = Go("Ring", prefab.transform);
            bomb.SphereRadiusHQ = Go("RingHQ", prefab.transform);
            bomb.Set("_shakeDuration", 0.5f); // invented: the bomb trembles half a second before it goes off
        }
        return prefab;
    });

    /// <summary>The Mutation pickup: its pulse and shake tuning, then the mutation screen on contact.</summary>
    static GameObject MutationPickup() => Cached("MutationPickup", () =>
    {
        var prefab = Pickup<Mutation>("Mutation");
        prefab.GetComponent<Mutation>().Set("_durationScale", 0.5f).Set("_durationShake", 0.3f).Set("_scale", 1.3f)
            .Set("_shakeMagnitude", 0.3f).Set("_ease", Ease.InOutSine).Set("_shakeScaleNormal", new Vector3(1f, 0f, 1f));
        return prefab;
    });

    /// <summary>Invented tuning: per kill 70 % XP, 25 % a credit, and the pickups by small chances; the first kills of
    /// the early waves are sure to drop a pickup (AtLeastAmount: drawn before the chances apply).</summary>
    static LootsSpawnSpecs LootSpecs(int waves, LootManager loot)
    {
        var specs = ScriptableObject.CreateInstance<LootsSpawnSpecs>();
        specs.name = "LootsSpawnSpecs";
        specs.WavesLoots = new WaveLoots[waves];
        for (int i = 0; i < waves; i++)
        {
            LootSpawnSpecs Spec(GameObject prefab, float weight, float atLeast) => new LootSpawnSpecs { id = prefab.name, Prefab = prefab, Weight = weight, AtLeastAmount = atLeast };
            specs.WavesLoots[i] = new WaveLoots
            {
                loots = new List<LootSpawnSpecs>
                {
                    Spec(loot.ExperienceLootRef, 70f, i < 3 ? 3 : 0), Spec(loot.CreditLootRef, 25f, i == 0 ? 2 : 0),
                    Spec(Pickup<GainHealth>("HealthPickup"), 1.5f, i == 0 ? 1 : 0), Spec(Pickup<ActivatableBomb>("BombPickup"), 1.5f, i == 2 ? 1 : 0),
                    Spec(Pickup<CollectAllXP>("CollectAllPickup"), 2f, i == 1 ? 1 : 0),
                },
            };
        }
        return specs;
    }
}
