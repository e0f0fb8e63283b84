// The PoolingManager's pools: one placeholder effect (a particle system) per PoolId the game plays.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Pools
{
    /// <summary>Adds the PoolingManager with a pool for every PoolId the game plays under parent. Sizes and lifetimes are
    /// invented tuning values: enough effects for a crowded wave, each recycled after its (placeholder) burst.</summary>
    public static void Build(Transform parent)
    {
        var pools = new List<PoolingManager.PoolData>();
        foreach (PoolingManager.PoolId id in Enum.GetValues(typeof(PoolingManager.PoolId)))
        {
            if (id == PoolingManager.PoolId.None) continue;
            var prefab = global::Build.Prefab("VFX_" + id);
            var particles = prefab.Add<ParticleSystem>();
            // The shield-like effects are driven through their force-field controller (SlowDownField, SuperCharge).
            bool field = id == PoolingManager.PoolId.ForceField || id == PoolingManager.PoolId.Supercharge;
            if (field) prefab.Add<ForceFieldControllerCustom>().controlParticleSystem = particles;
            pools.Add(new PoolingManager.PoolData
            {
                Prefab = prefab, Id = id, PoolSize = field ? 8 : 16, AutoRecycleAfterTime = field ? 1e6f : 1.5f, // fields: until the weapon releases them
            });
        }
        global::Build.Go("PoolingManager", parent).Add<PoolingManager>().Set("Pools", pools);
    }
}
