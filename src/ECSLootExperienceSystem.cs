/*
 * Moves experience and credit loot entities toward the player ship and collects them once they are
 * close enough. Each update reads the ship's position, speed and magnet radius from MonoBehaviour
 * singletons. It then runs a main-thread ForEach over the loot that marks, moves and destroys
 * entities while adding up their values. Finally it spends the experience total on level-ups and
 * adds the credit total to the session. The system starts disabled and only runs once
 * ECSLootManager enables it.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

#region System Class

[RequireMatchingQueriesForUpdate]
public partial class ECSLootExperienceSystem : SystemBase
{
    #region Public Variables

    /// <summary>
    /// One-shot request: OnUpdate copies it and clears it at once, so setting it pulls every loot
    /// entity for a single frame; because IsPulled is never reset here, those entities keep homing
    /// afterwards.
    /// </summary>
    public bool PullAllExperienceNextFrame;

    #endregion

    #region Private Variables

    EndSimulationEntityCommandBufferSystem EndSimulationEntityCommandBufferSystemRef;

    #endregion

    #region Unity Functions

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();

        // Starts disabled; ECSLootManager.Start turns it on.
        Enabled = false;

        //Caching
        EndSimulationEntityCommandBufferSystemRef = World.GetExistingSystemManaged<EndSimulationEntityCommandBufferSystem>();
    }

    [Preserve]
    protected override void OnUpdate()
    {
        // Destruction is recorded here and played back by the end-of-simulation system, because
        // the ForEach below cannot make structural changes while it iterates.
        EntityCommandBuffer frameCmd = EndSimulationEntityCommandBufferSystemRef.CreateCommandBuffer();

        int _experienceCount = 0;
        int _creditCount = 0;

        float3 playerPosition = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position;
        float extraRadius = 0f;
        float playerMovementSpeed = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerShip>().MovementSpeed;

        float timeDelta = CheckedStateRef.WorldUnmanaged.Time.DeltaTime;
        float globalSpeedMultiplier = SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier;

        bool shouldPullAllExperience = PullAllExperienceNextFrame;
        PullAllExperienceNextFrame = false;

        // Without a magnet child the radius stays 0, so loot is marked as pulled almost only by
        // the one-frame request.
        GeometrySurvivor_Upgrade_Magnet magnetUpgrade = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponentInChildren<GeometrySurvivor_Upgrade_Magnet>();

        if (magnetUpgrade != null)
            extraRadius += magnetUpgrade.GetCurrentPullRadius();

        //Job
        Entities
        .WithName("ECSLootExperienceSystem")
        .ForEach((ref ECSLootComponentData lootData, ref LocalTransform localTransform, in Entity entity) =>
        {
            // Distance is taken before this frame's move, so the pickup check below uses the
            // pre-move position.
            float distanceFromPlayer = math.distance(playerPosition, localTransform.Position);

            if (shouldPullAllExperience || distanceFromPlayer <= extraRadius)
                lootData.IsPulled = true;

            if (lootData.IsPulled)
            {
                float3 directionToPlayer = math.normalize(playerPosition - localTransform.Position);
                float speed = playerMovementSpeed * lootData.PullSpeedMultiplier;

                // Step length is ship speed times the loot's multiplier, scaled by frame time and
                // global game speed; e.g. speed 10, multiplier 2, delta 0.02 and game speed 1 move
                // the loot 0.4 units toward the ship.
                localTransform.Position += directionToPlayer * speed * timeDelta * globalSpeedMultiplier;
            }

            if(distanceFromPlayer <= lootData.AcceptableDistanceFromPlayerToGetPicked)
            {
                frameCmd.DestroyEntity(entity);

                // Run executes the lambda on this thread right away, so these sums are complete
                // when the loops below read them.
                switch(lootData.Id)
                {
                    case ECSLootType.Experience: _experienceCount += lootData.Value; break;
                    case ECSLootType.Credit: _creditCount += lootData.Value; break;
                }
            }
        })
        .Run();

        //Increase XP
        PlayerUpgradesHandler playerUpgradesHandler = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerUpgradesHandler>();

        // XP is added one point at a time so one large total can cross several thresholds; e.g.
        // CurrentXP 8, threshold 10 and 5 points level up at the second point, reset to 0, and end
        // at 3 if the new threshold is above 3.
        for (int i = 0; i < _experienceCount; i++)
        {
            playerUpgradesHandler.CurrentXP++;

            if (playerUpgradesHandler.CurrentXP >= playerUpgradesHandler.GetNextLevelExperienceThreshold())
            {
                playerUpgradesHandler.CurrentXP = 0;
                playerUpgradesHandler.CurrentLevel++;

                // An upgrade screen is requested for each level gained, but only while the HUD
                // reports at least 3 remaining.
                if (SingletonMonoBehaviour<UIGeneralHUD>.Instance.GetRemainingTime() >= 3f)
                    SingletonMonoBehaviour<UI_Manager>.Instance.RequestUpgradeScreen();
            }
        }

        //Increase Credits
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected += _creditCount;
    }

    #endregion
}
#endregion
