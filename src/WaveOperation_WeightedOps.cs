/*
 * A wave that, in Awake, draws one operation from each pool by weight and adds up their enemy
 * counts. SpawningMainWave starts every drawn operation and finishes after one frame.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaveOperation_WeightedOps : EnemyWave
{
    [System.Serializable]
    public class OperationsPool
    {
        public string name;
        public WeightedOp[] OperationPool;
    }

    [System.Serializable]
    public class WeightedOp
    {
        public Operation Op;

        [Range(0, 100)]
        public int Weight;
    }

    [Header("SPAWNING WEIGHTED OPERATIONS for this wave")]
    public OperationsPool[] OperationsPools;


    Operation[] _pickedOperations;

    int _numberOfEnemiesCounter;

    void Awake()
    {
        _pickedOperations = new Operation[OperationsPools.Length];
        for (int i = 0; i < _pickedOperations.Length; i++)
        {
            _pickedOperations[i] = PickOperation(OperationsPools[i].OperationPool);
            _numberOfEnemiesCounter += _pickedOperations[i].NumberOfEnemies;
        }
    }

    public override int GetTotalAmountOfEnemies()
    {
        return _numberOfEnemiesCounter;
    }

    public override IEnumerator SpawningMainWave()
    {
        for (int i = 0; i < _pickedOperations.Length; i++)
        {
            StartOperation(_pickedOperations[i]);
        }

        yield return null;
    }


    /// <summary>
    /// Draws a value from 1 to 100 and walks the ops, each one claiming the next Weight values.
    /// With weights 30 and 70, the first op gets 1–30 and the second gets 31–100, so a draw of 45
    /// picks the second. Zero-weight ops are never chosen. If the weights sum to less than the
    /// draw, an error is logged and null is returned.
    /// </summary>
    protected Operation PickOperation(WeightedOp[] weightedOps)
    {
        int randomValue = Random.Range(1, 101);

        int leftBound = 1;

        for (int i = 0; i < weightedOps.Length; i++)
        {
            for (int j = leftBound; j < leftBound + weightedOps[i].Weight; j++)
            {
                if (j == randomValue)
                {
                    return weightedOps[i].Op;
                }
            }
            leftBound += weightedOps[i].Weight;
        }
        Debug.LogError("Weights on Weighted ops pool should always sum to 100 (in order to ensure that an operation will get picked)" + randomValue);
        return null;
    }
}
