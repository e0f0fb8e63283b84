/*
 * Shrinks fragment entities over time and then destroys them. Each fragment's timer advances by
 * the frame delta, and after TimeBeginFadeAt its scale eases from OriginalScale down to 5% of it.
 * Destroys are recorded in parallel into a buffer from the end-of-simulation command buffer
 * system, which plays them back later in the frame.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Burst;
using Unity.Mathematics;

[RequireMatchingQueriesForUpdate]
[BurstCompile]
public partial class ECSFragmentDebrisSystem : SystemBase
{
    private EndSimulationEntityCommandBufferSystem EndSimulationEntityCommandBufferSystemRef;

    protected override void OnCreate()
    {
        base.OnCreate();

        if (SystemAPI.TryGetSingleton(out ECSPrefabLibraryComponentData prefabs))
        {
            Entity prefabLibraryEntity = SystemAPI.GetSingletonEntity<ECSPrefabLibraryComponentData>();
        }
        this.EndSimulationEntityCommandBufferSystemRef = World.GetExistingSystemManaged<EndSimulationEntityCommandBufferSystem>();
    }

    protected override void OnUpdate()
    {
        FadeFragments(EndSimulationEntityCommandBufferSystemRef.CreateCommandBuffer().AsParallelWriter(), SystemAPI.Time.DeltaTime);
        // Registers the scheduled job so the command buffer system waits for it before playing
        // back the recorded destroys.
        EndSimulationEntityCommandBufferSystemRef.AddJobHandleForProducer(Dependency);
    }

  
    private void FadeFragments(EntityCommandBuffer.ParallelWriter frameCmd,float deltaTime)
    {
          Entities.ForEach((ref ECSECSFragmentComponentData fragment, ref LocalTransform localTransform, ref PostTransformMatrix postTransform, Entity entity) =>
          {
              fragment.Timer += deltaTime;

              if (fragment.Timer >= fragment.TimeBeginFadeAt)
              {
                  float t = fragment.Timer - fragment.TimeBeginFadeAt;

                  // TimeEndFadeAt acts as the fade length. For example, with TimeBeginFadeAt 3,
                  // TimeEndFadeAt 2 and Timer 4, t is 0.5 and the scale becomes 0.525 ×
                  // OriginalScale; the entity is destroyed once Timer reaches 5.
                  t /= fragment.TimeEndFadeAt;
                  t = Mathf.Clamp(t, 0.0f, 1.0f);

                  localTransform.Scale = (Mathf.Lerp(1.0f, 0.05f, t) * fragment.OriginalScale);
                  // PostTransformMatrix is reset, so the scale is applied once, through
                  // LocalTransform.
                  postTransform.Value = float4x4.identity;

                  if (t >= 1.0f)
                  { 
                      // The sort key is the same for every destroy.
                      frameCmd.DestroyEntity(0, entity);
                  }
              }
          }).ScheduleParallel();
    }
}
