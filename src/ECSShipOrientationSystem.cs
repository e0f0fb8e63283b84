/*
 * Turns each entity that has the orientation component, a LocalTransform and a LocalToWorld to
 * face the player ship every update. The player position is read once on the main thread and
 * captured by the parallel job, and each rotation is built with a fixed world up axis.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Transforms;
using Unity.Burst;


[BurstCompile]
[RequireMatchingQueriesForUpdate]
public partial class ECSShipOrientationSystem : SystemBase
{

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();

    }

    [Preserve]
    protected override void OnUpdate()
    {
        // Read outside the job because the singleton is a managed object; the lambda captures only
        // this float3 value.
        float3 playerPosition = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;

        float3 up = new float3(0, 1, 0);

        Entities
          .WithAll<ECSShipOrientation_ComponentData>()
          .ForEach((ref ECSShipOrientation_ComponentData orientation, ref LocalTransform localTransform,
          in LocalToWorld worldMatrix, in Entity entity) =>
          {

              // Uses the entity's world position from LocalToWorld, as of the last transform
              // update, not its LocalTransform position.
              float3 targetDirection = playerPosition - worldMatrix.Position;

              targetDirection = math.normalize(targetDirection);

              localTransform.Rotation = quaternion.LookRotation(targetDirection, up);

          }).ScheduleParallel();

    }



}
