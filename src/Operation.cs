/*
 * Serializable data describing one spawn batch for EnemyWave: timing and repetition, the pattern,
 * how many enemies and from which prefabs, and the geometry for each pattern. The
 * NaughtyAttributes ShowIf and HideIf attributes show only the fields that match the chosen
 * pattern and mode. AllowNesting lets them work inside this nested class.
 */
using UnityEngine;
using NaughtyAttributes;
using System;

[Serializable]
public class WeightedEnemy
{
    public GameObject EnemyTypePrefab;
    /// <summary>
    /// Weights in a pool are read as slices of a 1 to 100 roll, so together they should total 100.
    /// </summary>
    [Range(0, 100)]
    public int Weight = 100;
}

[Serializable]
public class Operation
{
    /// <summary>
    /// Appears in log messages when an operation is aborted.
    /// </summary>
    public string name = string.Empty;
    public float DelayStartOperation;
    public IterationMode OpIterationMode;
    [AllowNesting]
    [ShowIf("OpIterationMode", IterationMode.repeating)]
    public float OpIterationInterval;

    public SpawnPattern Pattern;
    public int NumberOfEnemies;
    public float SpawnInterval;
    public bool PlayerTrackingWhileSpawning;
    /// <summary>
    /// Chooses between cycling FixedEnemies in order and rolling each enemy from WeightedEnemies.
    /// </summary>
    public bool UsingFixedEnemies = true;
    public GameObject[] FixedEnemies = new GameObject[0];
    public WeightedEnemy[] WeightedEnemies = new WeightedEnemy[0];
    [Space(20)]
    [ShowIf("ShowOptionCenterToPlayerAngle")]
    [AllowNesting]
    public bool RandomPlayerToCenterAngle = true;
    [AllowNesting]
    [HideIf("RandomPlayerToCenterAngle")]
    public int PlayerToCenterAngle;
    [ShowIf("Pattern", SpawnPattern.randomDiscAroundPlayer)]
    [AllowNesting]
    public float MinDistanceFromPlayer;
    [ShowIf("Pattern", SpawnPattern.randomDiscAroundPlayer)]
    [AllowNesting]
    public float MaxDistanceFromPlayer;
    [ShowIf("Pattern", SpawnPattern.randomAwayFromPlayer)]
    [AllowNesting]
    public float MinimumAwaySpawnDistanceFromPlayer;
    [ShowIf("Pattern", SpawnPattern.circular)]
    [AllowNesting]
    public float Radius;    
    [ShowIf("Pattern", SpawnPattern.polygonial)]
    [AllowNesting]
    public float EdgeDistanceFromCenter;
    [ShowIf("Pattern", SpawnPattern.polygonial)]
    [AllowNesting]
    public float CenterDistanceFromPlayer;
    [ShowIf("Pattern", SpawnPattern.polygonial)]
    [AllowNesting]
    public int NumberOfEdges;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public float RectCenterDistanceFromPlayer;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public float SpawnAngle;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public int NumberOfRows;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public int NumberOfColumns;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public float GapBetweenRowElements;
    [ShowIf("Pattern", SpawnPattern.filledRectangle)]
    [AllowNesting]
    public float GapBetweenColumnElements;

    /// <summary>
    /// The ShowIf string above refers to this method by name, so the method and that string must be
    /// renamed together.
    /// </summary>
    public bool ShowOptionCenterToPlayerAngle()
    {
        if (Pattern == SpawnPattern.polygonial || Pattern == SpawnPattern.filledRectangle)
        {
            return true;
        }

        return false;
    }
}
