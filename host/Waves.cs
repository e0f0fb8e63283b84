// The WaveSpawner's 20 waves (one a minute), as EnemyWave children with their spawning operations. Every number here
// is invented tuning: the crowd grows wave by wave, every enemy kind appears, and emergency refills keep a minimum.
using System;
using System.Collections.Generic;
using UnityEngine;
using static EnemyShipId;
using static SpawnPattern;

/// <summary>
/// Turns the wave table into components: Table holds one Wave record per minute, Build makes a
/// child object with the matching EnemyWave component for each record, and Enemy supplies the
/// cached enemy prefabs that every Operation lists.
/// </summary>
public static class Waves
{
    /// <summary>Seconds per wave (the HUD's countdown is Waves.Length times this).</summary>
    public const float Interval = 60f;

    /// <summary>Test aid (`--waves N`): only the first N waves are loaded, so a run lasts N minutes; 0 loads all.</summary>
    public static int Loaded;

    /// <summary>
    /// These short names keep the table rows readable; Op also compares against Ring, Polygon and
    /// Rect to tell formations apart.
    /// </summary>
    const SpawnPattern Disc = randomDiscAroundPlayer, Away = randomAwayFromPlayer, Ring = circular, Polygon = polygonial, Rect = filledRectangle;

    /// <summary>A wave: the arena's minimum (refilled by the emergency operation) and maximum, and its operations;
    /// Rows makes it a WaveOperation_Directional, Pools a WaveOperation_WeightedOps (one pick per pool).</summary>
    sealed record Wave(int Min, int Max, Operation Emergency, Operation[] Ops, (int rows, int cols, float delay, float every)[] Rows = null, Operation[][] Pools = null);

    /// <summary>
    /// A wave built this way has neither Rows nor Pools, so Build gives it a plain WaveOperation
    /// with these operations.
    /// </summary>
    static Wave W(int min, int max, Operation emergency, params Operation[] ops) => new(min, max, emergency, ops);

    /// <summary>
    /// Wraps operations in an array so a record built with `new(...)` can take its positional Ops
    /// inline, and so a pool can be written as one array.
    /// </summary>
    static Operation[] Ops(params Operation[] ops) => ops;

    /// <summary>count enemies of the kinds in turn, after delay, every `every` seconds (0: once).</summary>
    static Operation Op(SpawnPattern pattern, int count, float delay, float every, params EnemyShipId[] kinds)
    {
        // Formation patterns get a SpawnInterval of 0 instead of 0.1, because their enemies make
        // up one shape.
        bool formation = pattern == Ring || pattern == Polygon || pattern == Rect;
        // Every distance and layout field is filled whatever the pattern. The name is built from
        // the enum names, e.g. "circular 8x FastFollowerShip". NumberOfRows uses integer division
        // over two columns, so Rect 10 gives 5 rows and Rect 12 gives 6. An `every` of 0 gives
        // runOnlyOnce and anything above 0 gives repeating.
        return new Operation
        {
            name = $"{pattern} {count}x {string.Join("+", kinds)}", Pattern = pattern, NumberOfEnemies = count, DelayStartOperation = delay,
            OpIterationMode = every > 0 ? IterationMode.repeating : IterationMode.runOnlyOnce, OpIterationInterval = every,
            SpawnInterval = formation ? 0f : 0.1f, UsingFixedEnemies = true, FixedEnemies = Array.ConvertAll(kinds, Enemy),
            MinDistanceFromPlayer = 12f, MaxDistanceFromPlayer = 20f, MinimumAwaySpawnDistanceFromPlayer = 18f, Radius = 15f,
            EdgeDistanceFromCenter = 5f, CenterDistanceFromPlayer = 18f, NumberOfEdges = 4, RandomPlayerToCenterAngle = true,
            RectCenterDistanceFromPlayer = 18f, NumberOfColumns = 2, NumberOfRows = count / 2, GapBetweenRowElements = 1.6f, GapBetweenColumnElements = 1.6f,
        };
    }

    /// <summary>
    /// An emergency refill spawns away from the player, with no delay, and runs only once each time
    /// it is activated.
    /// </summary>
    static Operation Refill(int count, params EnemyShipId[] kinds) => Op(Away, count, 0f, 0f, kinds);

    /// <summary>Made afresh per run (operations are mutable).</summary>
    static Wave[] Table() => new[]
    {
        W(6, 40, Refill(5, FollowerShip), Op(Disc, 6, 0f, 6f, FollowerShip)),
        W(7, 45, Refill(5, FollowerShip), Op(Disc, 6, 0f, 6f, FollowerShip), Op(Ring, 8, 10f, 15f, FastFollowerShip)),
        W(8, 50, Refill(5, FollowerShip), Op(Disc, 6, 0f, 6f, FollowerShip, AcceleratorShip), Op(Polygon, 8, 5f, 12f, AcceleratorShip)),
        new(9, 55, Refill(6, FastFollowerShip), Ops(Op(Disc, 6, 0f, 6f, FollowerShip, FastFollowerShip)), Rows: new[] { (3, 2, 5f, 12f) }),
        W(10, 60, Refill(6, FollowerShip), Op(Disc, 6, 0f, 7f, DasherShip, FollowerShip), Op(Away, 6, 3f, 10f, RoamerPurpleStarShip)),
        W(11, 65, Refill(6, FastFollowerShip), Op(Disc, 6, 0f, 6f, ExploderShip, FollowerShip), Op(Rect, 8, 5f, 12f, GridWalkerShip)),
        W(12, 70, Refill(6, FollowerShip), Op(Ring, 10, 0f, 12f, RotatorShip), Op(Disc, 6, 2f, 6f, FastFollowerShip, AcceleratorShip)),
        new(13, 75, Refill(6, FollowerShip), Ops(Op(Disc, 6, 0f, 8f, SplitterAcceleratorShip, FollowerShip)), Rows: new[] { (4, 3, 4f, 10f) }),
        W(14, 80, Refill(8, FastFollowerShip), Op(Disc, 6, 0f, 7f, MultiDasherShip, ExploderShip), Op(Away, 8, 2f, 10f, RoamerPurpleStarShip, GridWalkerShip)),
        new(15, 85, Refill(8, FollowerShip), null, Pools: new[]
        {
            Ops(Op(Disc, 8, 0f, 6f, HopperShip), Op(Disc, 8, 0f, 6f, GridWalkerFranticShip)),
            Ops(Op(Ring, 12, 3f, 10f, FollowerShip), Op(Polygon, 12, 3f, 10f, FastFollowerShip)),
            Ops(Op(Away, 4, 5f, 15f, GeneratorShip), Op(Disc, 6, 5f, 12f, SplitterAcceleratorShip)),
        }),
        W(16, 90, Refill(8, FollowerShip), Op(Disc, 3, 0f, 12f, GeneratorShip), Op(Disc, 8, 1f, 6f, FollowerShip, FastFollowerShip)),
        W(17, 95, Refill(8, FastFollowerShip), Op(Disc, 4, 0f, 8f, ExploderLargeShip, RoamerPurpleStarShip), Op(Rect, 10, 3f, 12f, AcceleratorShip)),
        new(18, 100, Refill(8, FollowerShip), Ops(Op(Disc, 6, 0f, 8f, SplitterAcceleratorShip, HopperShip)), Rows: new[] { (5, 3, 2f, 9f) }),
        new(19, 105, Refill(10, FollowerShip), null, Pools: new[]
        {
            Ops(Op(Ring, 12, 0f, 10f, RotatorShip), Op(Polygon, 12, 0f, 10f, DasherShip)),
            Ops(Op(Disc, 8, 2f, 7f, MultiDasherShip, GridWalkerFranticShip), Op(Away, 8, 2f, 7f, RoamerPurpleStarShip, GridWalkerShip)),
            Ops(Op(Disc, 4, 4f, 10f, ExploderLargeShip, ExploderShip), Op(Disc, 3, 4f, 12f, GeneratorShip)),
        }),
        W(20, 110, Refill(10, FollowerShip), Op(Disc, 6, 0f, 7f, RotatorShip, MultiDasherShip), Op(Disc, 3, 2f, 12f, GeneratorShip), Op(Ring, 12, 5f, 12f, FastFollowerShip)),
        W(21, 115, Refill(10, FastFollowerShip), Op(Disc, 9, 0f, 6f, GridWalkerFranticShip, HopperShip, ExploderShip), Op(Polygon, 12, 3f, 12f, AcceleratorShip, SplitterAcceleratorShip)),
        new(22, 120, Refill(10, FollowerShip), Ops(Op(Disc, 4, 0f, 10f, ExploderLargeShip, GeneratorShip), Op(Ring, 14, 4f, 12f, FollowerShip)), Rows: new[] { (6, 3, 2f, 8f) }),
        new(23, 125, Refill(12, FollowerShip), null, Pools: new[]
        {
            Ops(Op(Disc, 10, 0f, 6f, FollowerShip, FastFollowerShip, DasherShip, HopperShip, ExploderShip), Op(Ring, 14, 0f, 9f, FastFollowerShip)),
            Ops(Op(Away, 8, 2f, 8f, RoamerPurpleStarShip, GridWalkerShip, RotatorShip, GridWalkerFranticShip), Op(Polygon, 12, 2f, 10f, MultiDasherShip)),
            Ops(Op(Disc, 4, 3f, 10f, GeneratorShip, SplitterAcceleratorShip, ExploderLargeShip, AcceleratorShip), Op(Rect, 12, 3f, 10f, AcceleratorShip)),
        }),
        W(24, 130, Refill(12, FastFollowerShip), Op(Disc, 10, 0f, 6f, FollowerShip, FastFollowerShip, AcceleratorShip, DasherShip, RoamerPurpleStarShip),
            Op(Ring, 16, 3f, 10f, FastFollowerShip), Op(Disc, 4, 5f, 10f, GeneratorShip, ExploderLargeShip)),
        new(25, 135, Refill(12, FollowerShip), Ops(Op(Disc, 10, 0f, 5f, GridWalkerShip, RotatorShip, HopperShip, ExploderShip, MultiDasherShip),
            Op(Polygon, 16, 3f, 12f, SplitterAcceleratorShip, MultiDasherShip)), Rows: new[] { (6, 4, 2f, 7f) }),
    };

    /// <summary>Builds the waves as children of the spawner, in order.</summary>
    public static EnemyWave[] Build(Transform spawner)
    {
        // The table is built again on each call, so a run never reuses operations that an earlier
        // run changed.
        var table = Table();
        // With Loaded 3, only waves 1 to 3 stay. A value of 0, a negative value, or one at least
        // as large as the table keeps all 20.
        if (Loaded > 0 && Loaded < table.Length) table = table[..Loaded];
        var waves = new EnemyWave[table.Length];
        for (int i = 0; i < table.Length; i++)
        {
            var w = table[i];
            // The `global::` prefix reaches the Build class, because this method is also named
            // Build. Children are named Wave1, Wave2 and so on, in table order.
            var go = global::Build.Go("Wave" + (i + 1), spawner);
            EnemyWave wave;
            // Pools is checked first because pool waves carry null Ops. Set is given each
            // component's field names as strings, so those strings must match the fields of
            // WaveOperation_WeightedOps, WaveOperation_Directional and WaveOperation.
            if (w.Pools != null)
                wave = go.Add<WaveOperation_WeightedOps>().Set("OperationsPools", Array.ConvertAll(w.Pools, Pool));
            else if (w.Rows != null)
                wave = go.Add<WaveOperation_Directional>().Set("SpawnOperations", w.Ops).Set("_directionalOps", Array.ConvertAll(w.Rows, Rows));
            else
                wave = go.Add<WaveOperation>().Set("SpawnOperations", w.Ops).Set("Environmentals", new Environmental[0]);
            // The arena limits come from the record, e.g. wave 1 keeps at least 6 and at most 40
            // enemies.
            wave.MinNumberOfEnemiesInArena = w.Min;
            wave.MaxNumberOfEnemiesInArena = w.Max;
            // Every wave uses the same 2-second interval for its emergency operation.
            wave.ActivationInterval_EmergencyOperation = 2f;
            wave.EmergencyOperation = w.Emergency;
            waves[i] = wave;
        }
        // The array keeps table order, so index i is wave i+1 and lasts Interval seconds.
        return waves;
    }

    /// <summary>A pool of operations with equal weights summing to 100.</summary>
    static WaveOperation_WeightedOps.OperationsPool Pool(Operation[] ops) => new WaveOperation_WeightedOps.OperationsPool
    {
        name = string.Join(" | ", Array.ConvertAll(ops, op => op.name)),
        OperationPool = Array.ConvertAll(ops, op => new WaveOperation_WeightedOps.WeightedOp { Op = op, Weight = 100 / ops.Length + (op == ops[0] ? 100 % ops.Length : 0) }),
    };

    /// <summary>Rows of directional walkers crossing the arena toward where the player was.</summary>
    static WaveOperation_Directional.DirectionalOperation Rows((int rows, int cols, float delay, float every) r) => new WaveOperation_Directional.DirectionalOperation
    {
        name = $"Directional {r.rows}x{r.cols}", NumberOfEnemies = r.rows * r.cols, NumberOfRows = r.rows, NumberOfColumns = r.cols,
        DelayStart = r.delay, IsRepeating = r.every > 0, IterationInterval = r.every, RandomPlayerToCenterAngle = true,
        DistanceFromPlayer = 24f, GapBetweenRowElements = 1.6f, GapBetweenColumnElements = 1.6f, StandingStillOnSpawnDuration = 1f,
    };

    /// <summary>
    /// Static, so each enemy kind gets one prefab that all operations and every later Build share
    /// for the life of the process.
    /// </summary>
    static readonly Dictionary<EnemyShipId, GameObject> Prefabs = new Dictionary<EnemyShipId, GameObject>();

    /// <summary>The wave's enemy "prefab": only its GeometrySurvivor_Subship.Id is read (the ECS prefab library holds the ship).</summary>
    static GameObject Enemy(EnemyShipId id)
    {
        // A kind seen before returns its existing prefab, so repeated kinds across the table
        // create no extra objects.
        if (Prefabs.TryGetValue(id, out var prefab)) return prefab;
        // The prefab is named after the kind, e.g. "Enemy_FollowerShip".
        prefab = global::Build.Prefab("Enemy_" + id);
        prefab.Add<GeometrySurvivor_Subship>().Id = id;
        // The new prefab is stored before it is returned, so the next request for this kind hits
        // the cache.
        return Prefabs[id] = prefab;
    }
}
