// The PoolingManager's pools (filled in by the weapons and loot issue).
using UnityEngine;

public static class Pools
{
    /// <summary>Adds the PoolingManager with a pool for every PoolId the game plays under parent.</summary>
    public static void Build(Transform parent)
    {
    }
}
