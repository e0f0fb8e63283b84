/*
 * Spins entities about their local axes at per-axis speeds scaled by random multipliers. The
 * MonoBehaviour holds the settings, and the baker copies them unchanged onto the entity. On its
 * first pass over an entity, the system draws one multiplier per axis between the configured
 * bounds and marks the component initialized, so the draw happens once. After that it adds speed
 * times multiplier times delta time to the stored Euler angles every update and rebuilds the
 * rotation from them.
 */
using UnityEngine;
using UnityEngine.Scripting;
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public class ECSTransformRotation : MonoBehaviour {

    public ECSTransformRotationComponentData Data;

    void Reset()
    {
        // With both bounds at one, every multiplier is exactly one and AnglesSpeed applies
        // unchanged.
        Data.RandomMultiplerPerAngleMin = new Vector3(1, 1, 1);
        Data.RandomMultiplerPerAngleMax = new Vector3(1, 1, 1);
    }

}


public class ECSTransformRotationBaker : Baker<ECSTransformRotation>
{
    public override void Bake(ECSTransformRotation authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);


        AddComponent(entity, authoring.Data);


    }
}


[RequireMatchingQueriesForUpdate]
public partial class ECSTransformRotationSystem : SystemBase
{

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();

    }


    [Preserve]
    protected override void OnUpdate()
    {


        // Read once here so the parallel job captures a plain float.
        float deltaTime = World.Time.DeltaTime;

        // Seeded from the tick count on every update. Each entity draws from its own state, made
        // from this one and its index.
        var randomCopy = new Unity.Mathematics.Random((uint)Environment.TickCount);




        Entities
            .ForEach((
            ref ECSTransformRotationComponentData rotationData,
            ref LocalTransform localTransform,
            in Entity entity
            ) =>
            {


                if (rotationData.Initialized == false)
                {

                    // XOR with the entity index gives entities initialised in the same update
                    // different seeds, and CreateFromIndex hashes the value so nearby seeds still
                    // produce unrelated sequences.
                    var entityRandom = Unity.Mathematics.Random.CreateFromIndex(randomCopy.state ^ (uint)entity.Index);
                    // NextFloat(min, max) returns a value in [min, max); for example, bounds 0.5
                    // and 1.5 give a multiplier such as 1.2.
                    rotationData.FinalMultipliers.x = entityRandom.NextFloat(rotationData.RandomMultiplerPerAngleMin.x, rotationData.RandomMultiplerPerAngleMax.x);
                    rotationData.FinalMultipliers.y = entityRandom.NextFloat(rotationData.RandomMultiplerPerAngleMin.y, rotationData.RandomMultiplerPerAngleMax.y);
                    rotationData.FinalMultipliers.z = entityRandom.NextFloat(rotationData.RandomMultiplerPerAngleMin.z, rotationData.RandomMultiplerPerAngleMax.z);

                    rotationData.Initialized = true;

                }



                // Angles accumulate in degrees without wrapping; for example, a speed of 90 with
                // multiplier 1.5 over a 0.02 s frame adds 2.7 degrees.
                rotationData.FinalAngles.x += rotationData.AnglesSpeed.x * rotationData.FinalMultipliers.x * deltaTime;
                rotationData.FinalAngles.y += rotationData.AnglesSpeed.y * rotationData.FinalMultipliers.y * deltaTime;
                rotationData.FinalAngles.z += rotationData.AnglesSpeed.z * rotationData.FinalMultipliers.z * deltaTime;


                // Quaternion.Euler takes degrees and converts implicitly to the Mathematics
                // quaternion stored in LocalTransform.
                localTransform.Rotation = Quaternion.Euler(rotationData.FinalAngles);


            }).ScheduleParallel();
    }


}
