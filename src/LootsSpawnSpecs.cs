/*
 * Serializable loot tables, one per wave, stored in an asset. Each WaveLoots lists LootSpawnSpecs,
 * each giving a prefab, a guaranteed count and a weight. OnValidate recomputes the derived running
 * sums and probabilities whenever the asset changes in the editor, using the same arithmetic
 * LootManager runs at startup. The debug flags only make the derived fields visible in the
 * inspector.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

[System.Serializable]
public class LootSpawnSpecs
{
    public string id;
    public GameObject Prefab;
    /// <summary>
    /// Used as a loop bound, so a fractional value rounds up to the next whole copy.
    /// </summary>
    public float AtLeastAmount;
    public float Weight;

    public bool DebugProbabilityMode;
    [ShowIf("DebugProbabilityMode")]
    [AllowNesting]
    public float AccumulatedWeight;
    [ShowIf("DebugProbabilityMode")]
    [AllowNesting]
    [Range(0,1)]
    public float Probability;
}

[System.Serializable]
public class WaveLoots
{
    public List<LootSpawnSpecs> loots = new List<LootSpawnSpecs>();
    public bool DebugProbabilityMode;
    [ShowIf("DebugProbabilityMode")]
    [AllowNesting]
    public float TotalAccumulatedWeight;
}

[CreateAssetMenu()]
public class LootsSpawnSpecs : ScriptableObject
{
    public WaveLoots[] WavesLoots;

    /// <summary>
    /// Runs in the editor when the asset loads or a value changes, so the derived fields never fall
    /// behind the weights.
    /// </summary>
    private void OnValidate()
    {
        UpdateLootsAccumulatedWeights();
    }
    
    private void UpdateLootsAccumulatedWeights()
    {
        foreach (WaveLoots waveLoot in WavesLoots)
        {
            float tempRollingAccumulatedWeight = 0;
            for (int i = 0; i < waveLoot.loots.Count; i++)
            {
                tempRollingAccumulatedWeight += waveLoot.loots[i].Weight;
                waveLoot.loots[i].AccumulatedWeight = tempRollingAccumulatedWeight;
            }

            waveLoot.TotalAccumulatedWeight = tempRollingAccumulatedWeight;

            for (int i = 0; i < waveLoot.loots.Count; i++)
            {
                if (waveLoot.TotalAccumulatedWeight == 0)
                {
                    waveLoot.loots[i].Probability = 0;
                }
                else
                {
                    waveLoot.loots[i].Probability = (waveLoot.loots[i].Weight / waveLoot.TotalAccumulatedWeight);
                }
            }
        }
    }
}
