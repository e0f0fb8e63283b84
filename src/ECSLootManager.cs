/*
 * Enables the loot system and spawns experience and credit entities at given positions. Start
 * caches the system from the default world and enables it. Both spawn methods instantiate a prefab
 * from ECSManager's prefab library and then place it, so they need ECSManager.Start and this Start
 * to have run first.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public class ECSLootManager : SingletonMonoBehaviour<ECSLootManager>
{
    #region Properties

    public ECSLootExperienceSystem ECSLootExperienceSystemRef { get; private set; }

    #endregion

    #region Unity Functions

    private void Start()
    {
        //Caching
        ECSLootExperienceSystemRef = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ECSLootExperienceSystem>();
        ECSLootExperienceSystemRef.Enabled = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    #endregion

    #region Public Methods

    public void SpawnExperience(Vector3 position)
    {
        Entity entity = ECSLootExperienceSystemRef.EntityManager.Instantiate(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Experience);

        // Overwrites the prefab's transform with the requested position, identity rotation and
        // unit scale.
        ECSLootExperienceSystemRef.EntityManager.SetComponentData(entity, new LocalTransform
        {
            Position = position,
            Rotation = quaternion.identity,
            Scale = 1f
        });
    }

    public void SpawnCredit(Vector3 position)
    {
        // Same as SpawnExperience, using the credit prefab.
        Entity entity = ECSLootExperienceSystemRef.EntityManager.Instantiate(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Credit);

        ECSLootExperienceSystemRef.EntityManager.SetComponentData(entity, new LocalTransform
        {
            Position = position,
            Rotation = quaternion.identity,
            Scale = 1f
        });
    }

    #endregion
}
