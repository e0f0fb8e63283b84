/*
 * Holds the fragment pool and a spawn queue. Spawn only records the ship's position, the rotation
 * of its subship's first child, its two colors and the damage info in a deferred list. Free moves
 * an effect from the used list to the available list and deactivates it. Start chooses the high or
 * low quality settings by hardware and fetches the ECS fragment manager system, which OnDestroy
 * clears.
 */
using System.Collections.Generic;
using UnityEngine;

public class FragmentSpawnManager : SingletonMonoBehaviour<FragmentSpawnManager>
{
    [System.Serializable]
    public class FragmentQualitySettingsData
    {
        public int MaxFrameFragments = 10;
        public int MaxPool = 100;
        public int MediumFragmentsBeginsAfter = 50; //Spawns medium quaity fragments at X
        public int LowFragmentsBeginsAfter = 50; //Spawns low quaity fragments at X
    }

    public FragmentQualitySettingsData HighQualityFragments;
    public FragmentQualitySettingsData LowQualityFragments;
    /// <summary>
    /// One queued spawn request. Position, rotation and colors are copied as values at Spawn time;
    /// the damage info is kept by reference.
    /// </summary>
    private class DeferedSpawnData
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Color PrimaryColor;
        public Color SecondaryColor;
        public DamageInfo dmgInfo;
    }
    public FragmentQualitySettingsData ActiveFragmentQuality { get; private set; }

    public GameObject Prefab;
    private List<FragmentDebrisEffect> AvailablePool = new List<FragmentDebrisEffect>();
    private List<FragmentDebrisEffect> UsedPool = new List<FragmentDebrisEffect>();

    private List<DeferedSpawnData> DeferSpawns = new List<DeferedSpawnData>();

    public float ExplosionForceMin = 50f;
    public float ExplosionForceMax = 100f;
    public float ExplosionRadius = 2f;
    public ECSFragmentManagerSystem FragmentManagerRef { get; private set; }

    private void Start()
    {
        FragmentManagerRef = Unity.Entities.World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ECSFragmentManagerSystem>();

        // High quality is the default; last-gen hardware switches to the low quality settings.
        ActiveFragmentQuality = HighQualityFragments;
        if (GameBoot.IsRunningOnLastGenHardware())
        {
            ActiveFragmentQuality = LowQualityFragments;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // FragmentManagerRef is only assigned in Start, so this relies on Start having run.
        FragmentManagerRef.Clear();
    }

    public void Spawn(EnemyShip ship, DamageInfo dmgInfo)
    {
        DeferSpawns.Add(new DeferedSpawnData()
        {
            Position = ship.transform.position,
            Rotation = ship.SubshipRef.transform.GetChild(0).rotation,
            PrimaryColor = ship.SubshipRef.PrimaryShipColor,
            SecondaryColor = ship.SubshipRef.EmmissiveShipColor,
            dmgInfo = dmgInfo
        });
    }

    /// <summary>
    /// Called by a cached effect's Update once all its fragments have shrunk. Deactivating the
    /// effect stops that Update until the effect is used again.
    /// </summary>
    public void Free(FragmentDebrisEffect fx)
    {
        UsedPool.Remove(fx);
        AvailablePool.Add(fx);
        fx.gameObject.SetActive(false);
    }
}
