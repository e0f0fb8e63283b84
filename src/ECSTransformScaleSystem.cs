/*
 * Each frame, scales every entity that has the scale data, a post-transform matrix and a local
 * transform, following a sine wave over elapsed time, in a parallel job.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

[RequireMatchingQueriesForUpdate]
public partial class ECSTransformScaleSystem : SystemBase
{
    protected override void OnUpdate()
    {
        float time = (float)SystemAPI.Time.ElapsedTime;

        Entities
        .WithAll<ECSTransformScaleComponentData, PostTransformMatrix, LocalTransform > ()
        .ForEach((ref ECSTransformScaleComponentData scaleData, ref PostTransformMatrix scaleMatrix, ref LocalTransform localTransform, Entity entity) =>
        {
            float3 t = math.sin(time * scaleData.Speed);
            t += new float3(1, 1, 1);
            // Maps sine's -1..1 range onto 0..1, so -1 yields MinScale and 1 yields MaxScale.
            t *= 0.5f;

            float3 targetSize = math.lerp(scaleData.MinScale, scaleData.MaxScale, t);
            scaleMatrix.Value = float4x4.Scale(targetSize);
        })
        .ScheduleParallel();
    }
}
