/*
 * A wave that combines ordinary spawn operations with directional operations. Each directional
 * operation places a rectangular block of walker entities some distance from the player and sends
 * them all along one shared direction toward the player. Directional operations run once or repeat
 * at IterationInterval. Each one captures the wave index when it starts, so it stops spawning once
 * the spawner moves on. A spawn is skipped if the alive enemies plus the block size would exceed
 * MaxNumberOfEnemiesInArena. The enemy total counts both kinds of operation.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Random = UnityEngine.Random;

public class WaveOperation_Directional : EnemyWave
{

    [Header("DIRECTIONAL ENEMIES")]
    [SerializeField] GameObject _directionalWalkerPrefab;
    [SerializeField] DirectionalOperation[] _directionalOps;

    [Header("SPAWNING OPERATIONS for this wave")]
    public Operation[] SpawnOperations;

    int _numberOfEnemies;


    /// <summary>
    /// Settings for one block: how many walkers, the grid shape and spacing, how far from the
    /// player it appears and at what angle, and how long walkers stand still after spawning.
    /// </summary>
    [System.Serializable]
    public class DirectionalOperation
    {
        public string name;
        public float DelayStart;
        public int NumberOfEnemies;

        public bool IsRepeating;

        [ShowIf("IsRepeating")]
        [AllowNesting]
        public float IterationInterval;


        /// <summary>
        /// When false, the fixed PlayerToCenterAngle is used instead of a random one.
        /// </summary>
        public bool RandomPlayerToCenterAngle = true;
        [HideIf("RandomPlayerToCenterAngle")]
        [AllowNesting]
        public int PlayerToCenterAngle;

        public float DistanceFromPlayer;

        public int NumberOfRows;
        public int NumberOfColumns;
        public float GapBetweenRowElements;
        public float GapBetweenColumnElements;

        public float StandingStillOnSpawnDuration;
    }


    void OnValidate()
    {
        if (EmergencyOperation != null)
        {
            if (EmergencyOperation.OpIterationMode == IterationMode.repeating)
            {
                EmergencyOperation.OpIterationMode = IterationMode.runOnlyOnce;
                Debug.LogWarning("Emergency spawning operations can not be repeatable! Use ActivationInterval instead");
            }

            if (EmergencyOperation.name == string.Empty)
                EmergencyOperation.name = "Emergency Operation";
        }

        if (SpawnOperations.Length == 0)
            return;

        for (int i = 0; i < SpawnOperations.Length; i++)
        {
            bool containingWeightedEnemies = SpawnOperations[i].WeightedEnemies.Length > 0;
            bool containingFixedEnemies = SpawnOperations[i].FixedEnemies.Length > 0;
            bool iteratingMode = SpawnOperations[i].UsingFixedEnemies;


            if (!containingFixedEnemies && containingWeightedEnemies && iteratingMode)
            {
                Debug.LogWarning("I disabled Iterating Mode boolean because you are using Weighted Enemies");
                SpawnOperations[i].UsingFixedEnemies = false;
            }

            else if (containingFixedEnemies && !containingWeightedEnemies&& !iteratingMode)
            {
                Debug.LogWarning("I enabled Iterating Mode boolean because you are using Fixed Enemies");
                SpawnOperations[i].UsingFixedEnemies = true;
            }

        }
    }

    private void Start()
    {
        for (int i = 0; i < SpawnOperations.Length; i++)
            _numberOfEnemies += SpawnOperations[i].NumberOfEnemies;

        for (int i = 0; i < _directionalOps.Length; i++)
            _numberOfEnemies += _directionalOps[i].NumberOfEnemies;
    }

    public override int GetTotalAmountOfEnemies()
    {
        return _numberOfEnemies;
    }

    public override IEnumerator SpawningMainWave()
    {
        for (int i = 0; i < SpawnOperations.Length; i++)
            StartOperation(SpawnOperations[i]);

        for (int i = 0; i < _directionalOps.Length; i++) {

            // The position math relies on NumberOfEnemies equaling rows times columns; a mismatch
            // is logged but spawning still goes ahead.
            if(_directionalOps[i].NumberOfEnemies != _directionalOps[i].NumberOfRows * _directionalOps[i].NumberOfColumns) {
                Debug.LogError("number of rows multiplied by the number of columns should be equal to number of enemies - DIRECTIONAL");
            }

            if (_directionalOps[i].IsRepeating)
                StartCoroutine(DirectionalSpawningRepeating(_directionalOps[i]));
            else
                StartCoroutine(DirectionalSpawningOnlyOnce(_directionalOps[i]));

        }

        yield return new WaitForSeconds(WaveSpawner.Instance.TimeIntervalBetweenWaves);
        StopAllCoroutines();
    }

    IEnumerator DirectionalSpawningRepeating(DirectionalOperation dirOp)
    {
        // Captured before the start delay, so the loop can notice a wave change during any wait.
        int myWaveIndex = WaveSpawner.Instance.GetCurrentWaveIndex();


        yield return new WaitForSeconds(dirOp.DelayStart);

        var iterationInterval = new WaitForSeconds(dirOp.IterationInterval);

        bool waveIsStillRunning = WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex);

        while (waveIsStillRunning)
        {
            // A block spawns whole or not at all on each pass; a skipped block is tried again
            // after the next interval.
            if (WaveSpawner.Instance.AliveEnemyCount + dirOp.NumberOfEnemies <= MaxNumberOfEnemiesInArena)
            {
                DirectionalSpawning(dirOp);
            }

            yield return iterationInterval;
            waveIsStillRunning = WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex);

            if (waveIsStillRunning == false)
            {
                Debug.Log("Directional Operation with name: " + dirOp.name + " was aborded because wave changed");
            }

        }


    }

    IEnumerator DirectionalSpawningOnlyOnce(DirectionalOperation dirOp)
    {
        int myWaveIndex = WaveSpawner.Instance.GetCurrentWaveIndex();

        yield return new WaitForSeconds(dirOp.DelayStart);

        // Checked after the delay, so the count reflects the arena at spawn time. Unlike the
        // repeating version, a refusal here is final.
        if (WaveSpawner.Instance.AliveEnemyCount + dirOp.NumberOfEnemies > MaxNumberOfEnemiesInArena)
        {
            Debug.Log("Operation with name: " + dirOp.name + " was aborded because MaxNumberOfEnemiesInArena was gonna be surpassed");
            yield break;
        }

        if (!WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex))
            yield break;   

        DirectionalSpawning(dirOp);
    }

    void DirectionalSpawning(DirectionalOperation dirOp)
    {

        (Vector3[], Vector3) positionsAndWalkDir = CalculateSpawnPositions(dirOp);

        for (int i = 0; i < dirOp.NumberOfEnemies; i++)
        {
            // All walkers in one block share the same walk direction; only their positions differ.
            Entity walker = ECSManager.Instance.ECSManagerSystemRef.
                SpawnEnemyShip(EnemyShipId.DirectionalWalkerShip, positionsAndWalkDir.Item1[i], Quaternion.identity, true);
            ECSManager.Instance.ECSManagerSystemRef.SetDirectionalWalkerSpecs(walker, positionsAndWalkDir.Item2, dirOp.StandingStillOnSpawnDuration);
        }

    }

    (Vector3[], Vector3) CalculateSpawnPositions(DirectionalOperation dirOp)
    {
        // Returns the world position of every walker and the normalized direction from the block's
        // center to the player.
        Vector3[] directionalPositions = new Vector3[dirOp.NumberOfEnemies];

        int angle = 0;
        if (dirOp.RandomPlayerToCenterAngle)
        {
            angle = Random.Range(0, 360);
        }
        else
        {
            // The fixed angle is negated before the rotation.
            angle = -dirOp.PlayerToCenterAngle;
        }

        int column_i = 0;
        int row_i = -1;

        for (int i = 0; i < dirOp.NumberOfEnemies; i++)
        {
            // Elements fill in groups of NumberOfRows: row_i advances every NumberOfRows elements
            // and column_i is the index within the group.
            if (i % dirOp.NumberOfRows == 0)
                row_i++;

            column_i = i;
            column_i %= dirOp.NumberOfRows;
            directionalPositions[i] = new Vector3(column_i * dirOp.GapBetweenColumnElements, 0, row_i * dirOp.GapBetweenRowElements);
            // Shifts the grid so it is centered on the origin. With NumberOfRows 2,
            // NumberOfColumns 3, a column gap of 1 and a row gap of 2, x takes the values -0.5 and
            // 0.5 and z takes -2, 0 and 2.
            directionalPositions[i] += new Vector3(-((dirOp.NumberOfRows - 1) * dirOp.GapBetweenColumnElements) / 2, 0, -((dirOp.NumberOfColumns - 1) * dirOp.GapBetweenRowElements) / 2);

            // The centered grid is pushed DistanceFromPlayer along +X, turned about the vertical
            // axis by angle, then moved to the player, so it sits at that distance in the chosen
            // direction.
            directionalPositions[i] += Vector3.right * dirOp.DistanceFromPlayer;
            directionalPositions[i] = Quaternion.AngleAxis(angle, Vector3.up) * directionalPositions[i];
            directionalPositions[i] += PlayerShip.Instance.transform.position;
        }

        // The midpoint of the first and last positions is the grid's center when the grid is full.
        Vector3 avg = Vector3.Lerp(directionalPositions[0], directionalPositions[dirOp.NumberOfEnemies - 1], 0.5f);

        Vector3 walkDir = (PlayerShip.Instance.transform.position - avg).normalized;

        return (directionalPositions, walkDir.normalized);
    }

}
