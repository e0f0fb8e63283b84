/*
 * Keeps preallocated instances of effect prefabs, one pool per PoolId, so that playing an effect
 * needs no instantiation. Awake builds every pool from the inspector array and indexes each pool
 * by its enum value. Play moves an item from Available to Used and places it. Update moves items
 * back once AutoRecycleAfterTime has elapsed, and RecycleAllNow moves all of them back at once.
 * Items move only between their own pool's two lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class PoolingManager : SingletonMonoBehaviour<PoolingManager
>
{

    public enum PoolId
    {
        /// <summary>
        /// Zero is None. The lookup array is indexed by enum value and sized by the enum's count.
        /// </summary>
        None,
        HolyHit_AutomAim,
        HolyHit_Clockgun,
        HolyHit_Proximity,
        HolyHit_Sniper,
        Exploder,
        HolyHit_Green,
        Explosion_Pro_Purple,
        Explosion_Pro_Green,
        Explosion_Pro_Yellow,
        Explosion_Simple_Red,
        Explosion_Simple_Green,
        Explosion_Pro_White,
        Warp_Green,
        ForceField,
        Supercharge,
        Explosion_Simple_Yellow
    }

    [Serializable]
    public class PoolData
    {
        public GameObject Prefab;
        public PoolId Id;
        [NonSerialized] public float TimeSpawned;
        /// <summary>
        /// This many instances are created in Awake, and Play never grows a pool past that number.
        /// </summary>
        public int PoolSize = 100;
        /// <summary>
        /// Seconds after Play before Update recycles an item. The default float.MaxValue is never
        /// reached, so such items stay in use until RecycleAllNow.
        /// </summary>
        public float AutoRecycleAfterTime = float.MaxValue;

        [NonSerialized] public List<PoolItemData> Available = new List<PoolItemData>();
        [NonSerialized] public List<PoolItemData> Used = new List<PoolItemData>();
        
        public bool AutoPlayParticle = true;
        public bool AutplayerChildrenParticle = true;
    }

    public class PoolItemData
    {
        public GameObject Instance;
        public float TimeSpawned;
        public ParticleSystem ParticleSystemRef;
        public Transform SpawnParent;

        /// <summary>
        /// Reparents the instance to SpawnParent, which Awake sets to the manager's own transform.
        /// </summary>
        public void RestoreParent()
        {
            Instance.transform.SetParent(SpawnParent);
        }
    }
        
        
    [SerializeField] PoolData[] Pools;
    /// <summary>
    /// Indexed by (int)PoolId and sized by the enum's count. Slots for ids with no entry in Pools
    /// stay null, so Play must only be given configured ids.
    /// </summary>
    PoolData[] ReorganizedPoolsByIndex;

    protected override void Awake()
    {
        base.Awake();
        ReorganizedPoolsByIndex = new PoolData[Enum.GetValues(typeof(PoolId)).Length];

        for (var i = 0; i < Pools.Length; i++)
        {
            var pool = Pools[i];
            // A later entry with the same Id overwrites this slot. Both sets of instances are
            // still created and recycled, but only the later set can be reached through Play.
            ReorganizedPoolsByIndex[(int)pool.Id] = pool;
            
            for (var j = 0; j < pool.PoolSize; j++)
            {
                var instance = Instantiate(pool.Prefab, transform);
                var poolItemData = new PoolItemData();
                poolItemData.Instance = instance;
                poolItemData.SpawnParent = transform;
                pool.Available.Add(poolItemData);

                // NOTE
                // This must de done in such a way the Awake method is CALLED, but the
                // OnEnable method is NOT. This is done to keep the startup performance as
                // good as possible along with making it render in the scene
                instance.SetActive(false);
                instance.SetActive(true);
                
                var particleSystem = instance.GetComponent<ParticleSystem>();
                if (particleSystem == null)
                    particleSystem = instance.GetComponentInChildren<ParticleSystem>();
                
                instance.SetActive(false);
            }
        }
    }

    public void RecycleAllNow()
    {
        for (var i = 0; i < Pools.Length; i++)
        {
            var pool = Pools[i];
            // The increment step j--, j++ leaves j at 0, so each pass removes the front of Used
            // until the list is empty.
            for (var j = 0; j < pool.Used.Count; j--, j++)
            {
                pool.Used[j].Instance.SetActive(false);
                pool.Available.Add(pool.Used[j]);
                pool.Used.RemoveAt(j);
            }
        }
    }
    
    void Update()
    {
        for (var i = 0; i < Pools.Length; i++)
        {
            var pool = Pools[i];

            for (var u = 0; u < pool.Used.Count; u++)
            {
                if (Time.time - pool.Used[u].TimeSpawned >= pool.AutoRecycleAfterTime)
                {
                    pool.Used[u].Instance.SetActive(false);
                    pool.Available.Add(pool.Used[u]);
                    pool.Used.RemoveAt(u);
                    // RemoveAt shifts the next item into slot u, so u is stepped back to examine
                    // that item.
                    u--;
                }
            }
        }
    }

    public PoolItemData Play(
        PoolId id, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        var pool = ReorganizedPoolsByIndex[(int)id];
        var available = pool.Available;
        var used = pool.Used;

        // An exhausted pool returns null instead of creating an instance, so callers must check
        // the result.
        if (available.Count == 0) 
        {
            return null;
        }
        else 
        {
            // Taking from the end avoids shifting the list and reuses the most recently recycled
            // item first.
            var poolItemData = available[available.Count - 1];
            available.RemoveAt(available.Count - 1);
            used.Add(poolItemData);
            
            poolItemData.Instance.transform.position = position;
            poolItemData.Instance.transform.rotation = rotation;
            poolItemData.Instance.transform.localScale = scale;
            poolItemData.Instance.SetActive(true);
            // Starts the clock that Update compares against AutoRecycleAfterTime.
            poolItemData.TimeSpawned = Time.time;
            
            return poolItemData;
        }
    }

    IEnumerator Test()
    {
        while (true)
        {
            Play(PoolId.Exploder, Vector3.zero, Quaternion.identity, Vector3.one);
            yield return new WaitForSeconds(2f);
        }
    }
}
