/*
 * Abstract base for wave scripts that place enemies by Operation. StartOperation picks an
 * operation's prefabs once, then runs a coroutine that does three things: waits
 * DelayStartOperation, checks that the wave that started it is still running and that the arena
 * cap allows the batch, and calls Spawning. Spawning computes every position for the batch from
 * the operation's pattern before placing any enemy, then spawns them one per SpawnInterval through
 * SpawnAtPosition. Positions are built around the player ship. The wave index captured at start
 * lets a coroutine stop once WaveSpawner moves to another wave.
 */
using System.Collections;
using UnityEngine;

public abstract class EnemyWave : MonoBehaviour
{
    [HideInInspector]
    public bool MainWaveIsRunning = false;

    [Header("Emergency Spawning Specs")]
    public float ActivationInterval_EmergencyOperation = 0.3f;
    [Header("Restrictions on the Number of Enemies")]
    public int MaxNumberOfEnemiesInArena = 100;
    public int MinNumberOfEnemiesInArena = 10;

    [SerializeField] protected GameObject ShipOwnerPrefab;

    /// <summary>
    /// Started by EmergencySpawningOnLow, the default reaction to a low enemy count.
    /// </summary>
    public Operation EmergencyOperation;

    public abstract int GetTotalAmountOfEnemies();

    public abstract IEnumerator SpawningMainWave();

    public virtual void BufferSpawningUntilMax()
    {

    }

    public virtual void EmergencySpawningOnLow()
    {
        StartOperation(EmergencyOperation);
    }

    /// <summary>
    /// Walks cumulative weight ranges: with weights 70 and 30, rolls 1 to 70 pick the first prefab
    /// and 71 to 100 the second. If the weights sum to less than 100, higher rolls fall through,
    /// log an error and return null, which Spawning then skips.
    /// </summary>
    protected GameObject GetEnemyFromPool(WeightedEnemy[] enemyPool)
    {
        //Weighting Random selection with possibility of changing odds 

        int randomValue = UnityEngine.Random.Range(1, 101); //this is not inclusive
        int currentValue = 1;

        for (int i = 0; i < enemyPool.Length; i++)
        {
            // Testing every value in this enemy's range is the same as checking currentValue <=
            // roll < currentValue + Weight; a weight of 0 gives an empty range.
            for (int j = currentValue; j < currentValue + enemyPool[i].Weight; j++)
            {
                if (j == randomValue)
                {
                    return enemyPool[i].EnemyTypePrefab;
                }
            }

            currentValue += enemyPool[i].Weight;
        }

        Debug.LogError("Weights on enemy pool should always sum to 100 (in order to ensure that an enemy will spawn)" + randomValue);
        return null;
    }

    /// <summary>
    /// Returns a point around the player's current position, in a random horizontal direction, at a
    /// uniform random distance between the two limits.
    /// </summary>
    protected Vector3 GetRandomDiscPosition(float minDistanceFromPlayer, float maxDistanceFromPlayer)
    {
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;

        float x = UnityEngine.Random.Range(-1f, 1f);
        float z = UnityEngine.Random.Range(-1f, 1f);
        float distance = UnityEngine.Random.Range(minDistanceFromPlayer, maxDistanceFromPlayer);

        Vector3 direction = new Vector3(x, 0, z).normalized;
        return playerPos + (direction * distance);
    }

    /// <summary>
    /// Rejection sampling: draws points uniformly over the WorldSize rectangle centered on the
    /// origin at y 0 until one lies farther than the given distance from the player. Precondition:
    /// some part of the rectangle must lie beyond that distance, or the loop never ends.
    /// </summary>
    private Vector3 GetAwayFromPlayerPosition(float minimumAwaySpawnDistanceFromPlayer)
    {
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;
        float x = 0;
        float z = 0;
        Vector3 randomPoint;
        do
        {
            x = UnityEngine.Random.Range(-GridSurvivors_BackgroundGrid.Instance.WorldSize.x / 2f, GridSurvivors_BackgroundGrid.Instance.WorldSize.x / 2f);
            z = UnityEngine.Random.Range(-GridSurvivors_BackgroundGrid.Instance.WorldSize.y / 2f, GridSurvivors_BackgroundGrid.Instance.WorldSize.y / 2f);
            randomPoint = new Vector3(x, 0, z);
        }
        while (Vector3.Distance(randomPoint, playerPos) <= minimumAwaySpawnDistanceFromPlayer);

        return randomPoint;
    }

    /// <summary>
    /// Spawns through the ECS manager using the prefab's GeometrySurvivor_Subship Id, at the given
    /// position with identity rotation. This base version always returns null, so callers get no
    /// object back.
    /// </summary>
    protected virtual GameObject SpawnAtPosition(GameObject subShipPrefab, Vector3 spawnPos)
    {
        ECSManager.Instance.ECSManagerSystemRef.SpawnEnemyShip(subShipPrefab.GetComponent<GeometrySurvivor_Subship>().Id, spawnPos, 
            Quaternion.identity, true);

        return null;
    }

    /// <summary>
    /// Prefabs are chosen once here, so a repeating operation reuses the same prefab list every
    /// iteration, while positions are recomputed each time in Spawning. The returned handle can be
    /// passed to StopCoroutine on this component.
    /// </summary>
    protected Coroutine StartOperation(Operation operation)
    {
        GameObject[] enemyPrefabs = CreateEnemiesToSpawnArray(operation);
        Coroutine coroutine;
        if (operation.OpIterationMode == IterationMode.runOnlyOnce)
        {
            coroutine = StartCoroutine(SpawningOnlyOnce(enemyPrefabs, operation));
        }
        else
        {
            coroutine = StartCoroutine(SpawningRepeatively(enemyPrefabs, operation));
        }

        return coroutine;
    }

    IEnumerator SpawningRepeatively(GameObject[] enemyPrefabs, Operation operation)
    {
        // The wave index is captured before the delay; the loop ends once WaveSpawner reports that
        // wave is no longer running.
        int myWaveIndex = WaveSpawner.Instance.GetCurrentWaveIndex();
        //InitialDelay
        yield return new WaitForSeconds(operation.DelayStartOperation);

        //After Delay, Aboid Cases: 1)If the Wave is no longer Running, 2)If the MaxAmount of enemies is Surpassed 
        YieldInstruction iterationInterval = new WaitForSeconds(operation.OpIterationInterval - operation.NumberOfEnemies * operation.SpawnInterval);
        bool waveIndexIsRunning = WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex);

        while (waveIndexIsRunning)
        {
            if (WaveSpawner.Instance.AliveEnemyCount + operation.NumberOfEnemies <= MaxNumberOfEnemiesInArena)
            {
                yield return Spawning(enemyPrefabs, operation);
            }

            yield return iterationInterval;

            // The wave is rechecked only after each interval, so a batch that has already begun
            // always runs to the end.
            waveIndexIsRunning = WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex);
            if (!waveIndexIsRunning)
            {
                Debug.Log("Operation with name: " + operation.name + " was aborded because wave changed");
            }
        }
    }

    IEnumerator SpawningOnlyOnce(GameObject[] enemyPrefabs, Operation operation)
    {
        int myWaveIndex = WaveSpawner.Instance.GetCurrentWaveIndex();
        //InitialDelay
        yield return new WaitForSeconds(operation.DelayStartOperation);

        //Aboid Cases: 1)If the Wave is no longer Running, 2)If the MaxAmount of enemies is Surpassed
        if (WaveSpawner.Instance.AliveEnemyCount + operation.NumberOfEnemies > MaxNumberOfEnemiesInArena)
        {
            Debug.Log("Operation with name: " + operation.name + " was aborded because MaxNumberOfEnemiesInArena was gonna be surpassed");
            yield break;
        }  
        if (!WaveSpawner.Instance.WaveWithIndexIsRunning(myWaveIndex))
        {
            yield break;
        }

        yield return Spawning(enemyPrefabs, operation);
    }

    IEnumerator Spawning(GameObject[] enemyPrefabs, Operation operation)
    {
        YieldInstruction spawnInterval = new WaitForSeconds(operation.SpawnInterval);
        //calculate all positions beforehand 
        //enemyPrefabs Array is just composed of 1 repeated index for the FixedEnemies or N differing indexes for the WeightedEnemies, these indexes are already filled up
        Vector3[] spawnPositions = null;
        // A pattern without a case leaves spawnPositions null, as does a polygon whose counts do
        // not divide; the batch then ends without spawning.
        switch (operation.Pattern)
        {
            case SpawnPattern.randomDiscAroundPlayer:
                spawnPositions = GetRandomDiscPositions(operation);
                break;
            case SpawnPattern.randomAwayFromPlayer:
                spawnPositions = GetRandomAwayFromPlayerPositions(operation);
                break;
            case SpawnPattern.circular:
                spawnPositions = GetCircularPositions(operation);
                break;
            case SpawnPattern.polygonial:
                spawnPositions = GetPolygonialPositions(operation);
                break;
            case SpawnPattern.filledRectangle:
                spawnPositions = GetFilledRectanglePositions(operation);
                break;
        }
        if (spawnPositions == null) yield break;

        Vector3 previousPlayerPos = PlayerShip.Instance.transform.position;
        Vector3 currentOffset = Vector3.zero;

        //Spawn
        for (int i = 0; i < enemyPrefabs.Length; i++)
        {
            // Null prefabs from an incomplete weight pool take no spawn and no wait.
            if (enemyPrefabs[i] != null)
            {
                if (operation.PlayerTrackingWhileSpawning)
                {
                    // Adds the player's total movement since the batch began: if the player moves
                    // 1 unit before the second spawn and 2 more before the third, those positions
                    // shift by 1 and 3.
                    currentOffset += (PlayerShip.Instance.transform.position - previousPlayerPos);
                    spawnPositions[i] += currentOffset;
                }

                previousPlayerPos = PlayerShip.Instance.transform.position;
                SpawnAtPosition(enemyPrefabs[i], spawnPositions[i]);
                // With SpawnInterval 0 the whole batch spawns in the same frame.
                if (operation.SpawnInterval != 0)
                {
                    yield return spawnInterval;
                }
            }
        }
    }

    //Helper Methods
    private GameObject[] CreateEnemiesToSpawnArray(Operation operation)
    {
        GameObject[] enemiesToSpawn = new GameObject[operation.NumberOfEnemies];

        if (operation.UsingFixedEnemies)
        {
            int currentFixedPrefab = 0;
            for (int i = 0; i < enemiesToSpawn.Length; i++)
            {
                // Fixed prefabs are used round-robin: with [A, B] and 5 enemies the list is A, B,
                // A, B, A.
                enemiesToSpawn[i] = operation.FixedEnemies[currentFixedPrefab];
                currentFixedPrefab = (currentFixedPrefab + 1) % operation.FixedEnemies.Length;
            }
        }
        else
        {
            for (int i = 0; i < enemiesToSpawn.Length; i++)
            {
                // Each slot rolls independently, so the mix in one batch only varies around the
                // weights.
                enemiesToSpawn[i] = GetEnemyFromPool(operation.WeightedEnemies);
            }
        }

        return enemiesToSpawn;
    }
    private Vector3[] GetRandomDiscPositions(Operation operation)
    {
        Vector3[] spawnPositions = new Vector3[operation.NumberOfEnemies];
        for (int i = 0; i < spawnPositions.Length; i++)
        {
            spawnPositions[i] = GetRandomDiscPosition(operation.MinDistanceFromPlayer, operation.MaxDistanceFromPlayer);
        }
        return spawnPositions;
    }
    private Vector3[] GetRandomAwayFromPlayerPositions(Operation operation)
    {
        Vector3[] spawnPositions = new Vector3[operation.NumberOfEnemies];
        for (int i = 0; i < spawnPositions.Length; i++)
        {
            spawnPositions[i] = GetAwayFromPlayerPosition(operation.MinimumAwaySpawnDistanceFromPlayer);       
        }
        return spawnPositions;
    }
    private Vector3[] GetCircularPositions(Operation operation)
    {
        Vector3[] spawnPositions = new Vector3[operation.NumberOfEnemies];
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;

        // Starting at -90 degrees puts the first enemy at +Z from the player, because Unity's
        // rotation about up turns +X toward -Z for positive angles. With 4 enemies they land at
        // +Z, +X, -Z and -X.
        float angle = -90f;
        float divider = 360f / operation.NumberOfEnemies;
        for (int i = 0; i < spawnPositions.Length; i++)
        {
            Vector3 position = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.right * operation.Radius;
            position += playerPos;
            spawnPositions[i] = position;
            angle += divider;
        }
        return spawnPositions;
    }
    private Vector3[] GetPolygonialPositions(Operation operation)
    {
        // Each edge must get the same number of enemies: its vertex plus NumberOfEnemies /
        // NumberOfEdges - 1 evenly spaced points toward the next vertex.
        if (operation.NumberOfEnemies % operation.NumberOfEdges != 0)
        {
            Debug.LogError("Number of enemies should be multiple of Number Of Edges, in order to maintain symmetry");
            // Null tells Spawning to place no enemy.
            return null;
        }

        Vector3[] spawnPositions = new Vector3[operation.NumberOfEnemies];
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;

        Vector3[] edgePositions = new Vector3[operation.NumberOfEdges];

        int finalRelativeOffsetAngle = 0;
        if (operation.RandomPlayerToCenterAngle)
        {
            finalRelativeOffsetAngle = Helpers.GetRandomAntidiametricAngleBetween(-45, 45);
        }
        else
        {
            // Negated so that a positive PlayerToCenterAngle turns the polygon's center from +X
            // toward +Z around the player.
            finalRelativeOffsetAngle = (-operation.PlayerToCenterAngle);
        }

        Vector3 centerPosition = playerPos + Quaternion.AngleAxis(finalRelativeOffsetAngle, Vector3.up) * Vector3.right * operation.CenterDistanceFromPlayer;

        // Vertices are laid out in the polygon's own frame, at angles i × 2π / NumberOfEdges
        // radians from +X. They are then rotated by the same offset angle and moved onto the
        // center.
        float angleDivider = 2 * Mathf.PI / operation.NumberOfEdges;    
        for (int i = 0; i < operation.NumberOfEdges; i++)
        {
            Vector3 edgePos = new Vector3(operation.EdgeDistanceFromCenter * Mathf.Cos(i * angleDivider), 0, 
                operation.EdgeDistanceFromCenter * Mathf.Sin(i * angleDivider));
            edgePositions[i] = edgePos;
        }

        int spawnIndex = 0;
        for (int i = 0; i < edgePositions.Length; i++)
        {
            Vector3 position = Quaternion.AngleAxis(finalRelativeOffsetAngle, Vector3.up) * edgePositions[i] + centerPosition;
            spawnPositions[spawnIndex] = position;
            spawnIndex++;

            int numberOfIntermidiaryPositions = operation.NumberOfEnemies / edgePositions.Length - 1;
            Vector3 directionTowardsNextEdgePos = (edgePositions[(i + 1) % edgePositions.Length] - edgePositions[i]).normalized;
            float lengthBetweenNextEdgePos = Vector3.Distance(edgePositions[(i + 1) % edgePositions.Length], edgePositions[i]);
            // With 12 enemies on 4 edges, each edge gets its vertex plus 2 points at 1/3 and 2/3
            // of the way to the next vertex; the last edge wraps to vertex 0.
            float lengthBetweenIntermidiaryEdgePos = lengthBetweenNextEdgePos / (numberOfIntermidiaryPositions + 1);
            for (int j = 0; j < numberOfIntermidiaryPositions; j++)
            {
                Vector3 spawnPosOnLine = directionTowardsNextEdgePos * lengthBetweenIntermidiaryEdgePos * (j + 1);
                Vector3 intermediaryPosition = edgePositions[i] + spawnPosOnLine;
                Vector3 finalPosition = Quaternion.AngleAxis(finalRelativeOffsetAngle, Vector3.up) * intermediaryPosition + centerPosition;
                spawnPositions[spawnIndex] = finalPosition;
                spawnIndex++;
            }
        }

        return spawnPositions;
    }
    private Vector3[] GetFilledRectanglePositions(Operation operation)
    {           

        // A mismatch only logs; the array is still sized by NumberOfEnemies and filled column by
        // column.
        if (operation.NumberOfEnemies != operation.NumberOfRows * operation.NumberOfColumns)
        {
            Debug.LogError("FilledRect: Number of enemies must be equal to number of rows multiplied by the number of columns");
        }
        // These writes change the Operation itself, so the zeroed gaps stay on it for later calls.
        if (operation.NumberOfRows == 1 && operation.GapBetweenRowElements != 0)
        {
            operation.GapBetweenRowElements = 0;
        }
        if (operation.NumberOfColumns == 1 && operation.GapBetweenColumnElements != 0)
        {
            operation.GapBetweenColumnElements = 0;
        }

        Vector3[] spawnPositions = new Vector3[operation.NumberOfEnemies];
        Vector3 playerPos = WaveSpawner.Instance.PlayerShip.transform.position;

        int finalRelativeOffsetAngle = 0;
        if (operation.RandomPlayerToCenterAngle)
        {
            finalRelativeOffsetAngle = Helpers.GetRandomAntidiametricAngleBetween(-45, 45);
        }
        else
        {
            finalRelativeOffsetAngle = (-operation.PlayerToCenterAngle);
        }

        int currentRow = 0;
        int currentColumn = -1;
        for (int i = 0; i < operation.NumberOfEnemies; i++)
        {
            // Rows fill first: with 3 rows and 2 columns, enemies 0 to 2 take column 0 and rows 0
            // to 2, and enemies 3 to 5 take column 1.
            if (i % operation.NumberOfRows == 0)
            {
                currentColumn += 1;
            }

            currentRow = i;
            currentRow %= operation.NumberOfRows;

            spawnPositions[i] = new Vector3(currentRow * operation.GapBetweenRowElements, 0, currentColumn * operation.GapBetweenColumnElements);
            // Shifts the grid so its middle sits at the local origin; 3 rows with gap 2 give row x
            // values of -2, 0 and 2.
            spawnPositions[i] += new Vector3(-((operation.NumberOfRows - 1) * operation.GapBetweenRowElements) / 2f, 0,
                                               -((operation.NumberOfColumns - 1) * operation.GapBetweenColumnElements) / 2f);

            // The offset turn is undone before the push and reapplied after it. Together these
            // three steps give a grid turned by SpawnAngle overall, with its center
            // RectCenterDistanceFromPlayer from the player in the offset direction.
            spawnPositions[i] = Quaternion.AngleAxis(operation.SpawnAngle - finalRelativeOffsetAngle, Vector3.up) * spawnPositions[i];
            spawnPositions[i] += (Vector3.right * operation.RectCenterDistanceFromPlayer);
            spawnPositions[i] = Quaternion.AngleAxis(finalRelativeOffsetAngle, Vector3.up) * spawnPositions[i];

            spawnPositions[i] += playerPos;
        }
        return spawnPositions;
    }
}
