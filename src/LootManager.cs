/*
 * Chooses what a dying enemy drops, using the loot table for the current wave. While the wave's
 * guaranteed list has entries, each drop takes and removes a random one; once it is empty, drops
 * are picked by cumulative weight. Experience and credit results go to ECSLootManager instead of
 * being instantiated, and any other prefab is instantiated under LootHolder. WaveSpawner's
 * wave-change event updates the wave index and refills the guaranteed list, so wave indices and
 * loot tables are expected to line up one to one.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class LootManager : SingletonMonoBehaviour<LootManager>
{
    [SerializeField] private LootsSpawnSpecs _spawnSpecs;
    /// <summary>
    /// This is the asset's own array object, so the weights written below change the asset's
    /// entries in memory.
    /// </summary>
    private WaveLoots[] _wavesLoots;
    
    [Header("For Debugging")] 
    [SerializeField]
    private List<GameObject> _atLeastAmountLoots = new List<GameObject>();
    
    [Header("Cached Refs")]
    public Transform LootHolder;
    private int _currentWaveIndex;
    public GameObject ExperienceLootRef;
    public GameObject CreditLootRef;

    protected override void Awake()
    {
        base.Awake();
        _wavesLoots = _spawnSpecs.WavesLoots;
    }

    private void Start()
    {
        // A mismatch is only logged; startup carries on.
        if (SingletonMonoBehaviour<WaveSpawner>.Instance.Waves.Length != _wavesLoots.Length)
        {
            Debug.LogError("You are have different number of waves (" + SingletonMonoBehaviour<WaveSpawner>.Instance.Waves.Length +
                           ") and waveLoots (" + _wavesLoots.Length + "). They must be the same");
        }

        // Repeats the asset's OnValidate arithmetic at runtime, so the derived weights are set
        // even if the editor never ran it.
        UpdateLootsAccumulatedWeights();
        UpdateAtLeastAmountLoots();
        SingletonMonoBehaviour<WaveSpawner>.Instance.OnWaveChange.AddListener(UpdateLootLists);
    }

    private void UpdateLootLists(int newWaveIndex)
    {
        _currentWaveIndex = newWaveIndex;
        UpdateAtLeastAmountLoots();
    }

    private void UpdateAtLeastAmountLoots()
    {
        // Clearing throws away any guaranteed drops from the previous wave that have not spawned
        // yet.
        _atLeastAmountLoots.Clear();
        foreach (LootSpawnSpecs loot in _wavesLoots[_currentWaveIndex].loots)
        {
            // AtLeastAmount is a float, so a fractional value rounds up. For example, 2.5 runs for
            // i = 0, 1, 2 and adds three copies.
            for (int i = 0; i < loot.AtLeastAmount; i++)
            {
                _atLeastAmountLoots.Add(loot.Prefab);
            }
        }
    }

    private void UpdateLootsAccumulatedWeights()
    {
        foreach (WaveLoots waveLoot in _wavesLoots)
        {
            // Running sums. Weights 2, 3, 5 give accumulated values 2, 5, 10, a total of 10, and
            // probabilities 0.2, 0.3, 0.5.
            float tempRollingAccumulatedWeight = 0;
            for (int i = 0; i < waveLoot.loots.Count; i++)
            {
                tempRollingAccumulatedWeight += waveLoot.loots[i].Weight;
                waveLoot.loots[i].AccumulatedWeight = tempRollingAccumulatedWeight;
            }

            waveLoot.TotalAccumulatedWeight = tempRollingAccumulatedWeight;

            for (int i = 0; i < waveLoot.loots.Count; i++)
            {
                // A zero total sets every probability to 0 rather than dividing by zero.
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

    public void SpawnLoot(Vector3 deadEnemyPos, DamageInfo dmgInfo)
    {
        GameObject lootToSpawn = null;
        GameObject spawnedLoot = null;
        // Guaranteed drops always come before weighted ones.
        if (_atLeastAmountLoots.Count == 0)
        {
            lootToSpawn = Spawn_ProbabilityMode();
        }
        else
        {
            lootToSpawn = Spawn_AtLeastAmountMode();
        }

        // Compared by reference against the prefab assets that the table points at.
        if (lootToSpawn == ExperienceLootRef)
        {
            SingletonMonoBehaviour<ECSLootManager>.Instance.SpawnExperience(deadEnemyPos);
        }
        else if (lootToSpawn == CreditLootRef)
        {
            SingletonMonoBehaviour<ECSLootManager>.Instance.SpawnCredit(deadEnemyPos);
        }
        else if (lootToSpawn != null)
        {
            spawnedLoot = Instantiate(lootToSpawn, deadEnemyPos, Quaternion.identity);
            spawnedLoot.transform.parent = LootHolder;
        }

        
        // Raised even when nothing was instantiated. spawnedLoot is null for ECS drops and when
        // there is no drop.
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnLootDropped(spawnedLoot, dmgInfo);
    }

    private GameObject Spawn_ProbabilityMode()
    {
        // A table whose weights are all zero drops nothing.
        if (_wavesLoots[_currentWaveIndex].TotalAccumulatedWeight == 0)
        {
            return null;
        }
        // The float overload includes both ends, so the roll falls in [0, total].
        float randomNumber = UnityEngine.Random.Range(0, _wavesLoots[_currentWaveIndex].TotalAccumulatedWeight);
        
        foreach (LootSpawnSpecs loot in _wavesLoots[_currentWaveIndex].loots)
        {
            // Returns the first entry whose running sum reaches the roll. With sums 2, 5, 10, a
            // roll of 4.2 picks the second entry.
            if (loot.AccumulatedWeight >= randomNumber)
            {
                return loot.Prefab;
            }
        }

        // Reached only when the roll is larger than every running sum. The sums are logged and no
        // loot drops.
        foreach (LootSpawnSpecs loot in _wavesLoots[_currentWaveIndex].loots)
        {
            Debug.Log(loot.AccumulatedWeight);
        }
        Debug.LogError("probability mode Error - random number:" + randomNumber);
        return null;
    }


    private GameObject Spawn_AtLeastAmountMode()
    {
        // The int overload excludes the upper bound, so the index lies in [0, Count-1]. Removing
        // the entry makes each guaranteed copy drop once, in random order.
        int randomIndex = Random.Range(0, _atLeastAmountLoots.Count);
        GameObject lootPrefab = _atLeastAmountLoots[randomIndex];
        _atLeastAmountLoots.RemoveAt(randomIndex);
        return lootPrefab;
    }
}
