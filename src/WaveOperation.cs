/*
 * A wave that runs a list of spawn operations and enables environmental objects after per-entry
 * delays. Start sums every operation's NumberOfEnemies to get the wave's enemy total.
 * SpawningMainWave launches everything at once, waits the spawner's wave interval, then stops the
 * coroutines this component started. Environmentals whose delay is longer than that interval
 * therefore never activate. OnValidate keeps the inspector data consistent in the editor.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Pairs a scene object with the number of seconds to wait before it is enabled.
/// </summary>
[System.Serializable]
public class Environmental
{
    public GameObject EnvironmentalRef;
    public float ActivationDelay;
}

public class WaveOperation : EnemyWave
{

    [Header("ENVIRONMENTALS for this wave")]
    public Environmental[] Environmentals;

    [Header("SPAWNING OPERATIONS for this wave")]
    public Operation[] SpawnOperations;

    int _numberOfEnemies = 0;

    void OnValidate()
    {
        if (EmergencyOperation != null)
        {
            // Emergency operations are forced to run once; their repetition comes from
            // ActivationInterval instead.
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

            // UsingFixedEnemies is changed only when exactly one enemy list is filled, to match
            // that list. With both lists or neither filled, the flag stays as set.
            if (!containingFixedEnemies && containingWeightedEnemies && iteratingMode)
            {
                Debug.LogWarning("I disabled Iterating Mode boolean because you are using Weighted Enemies");
                SpawnOperations[i].UsingFixedEnemies = false;
            }

            else if (containingFixedEnemies && !containingWeightedEnemies && !iteratingMode)
            {
                Debug.LogWarning("I enabled Iterating Mode boolean because you are using Fixed Enemies");
                SpawnOperations[i].UsingFixedEnemies = true;
            }

        }
    }

    private void Start()
    {
        // Runs once; GetTotalAmountOfEnemies reports this sum.
        for (int i = 0; i < SpawnOperations.Length; i++)
            _numberOfEnemies += SpawnOperations[i].NumberOfEnemies;
    }

    public override int GetTotalAmountOfEnemies()
    {
        return _numberOfEnemies;
    }

    public override IEnumerator SpawningMainWave()
    {
        for (int i = 0; i < Environmentals.Length; i++)
            StartCoroutine(ActivateEnvironmental(Environmentals[i]));

        for (int i = 0; i < SpawnOperations.Length; i++)
            StartOperation(SpawnOperations[i]);
        

        yield return new WaitForSeconds(WaveSpawner.Instance.TimeIntervalBetweenWaves);
        StopAllCoroutines();
    }

    IEnumerator ActivateEnvironmental(Environmental environmental)
    {
        yield return new WaitForSeconds(environmental.ActivationDelay);
        environmental.EnvironmentalRef.SetActive(true);
    }

}
