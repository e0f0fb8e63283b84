/*
 * Authoring component whose roamer data is copied onto the baked entity.
 */
using Unity.Entities;
using Unity.Mathematics;
using System;
using UnityEngine;
using Random = Unity.Mathematics.Random;
using Unity.Jobs;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Physics.Authoring;
using Unity.Transforms;
using static Unity.Physics.Math;
using static Unity.Mathematics.math;

public class ECSRoamer : MonoBehaviour{
    public ECSRoamer_ComponentData Data;
}

public class ECSRoamer_Baker : Baker<ECSRoamer>
{
    public override void Bake(ECSRoamer authoring)
    {
        // Uses TransformUsageFlags.None, so the baker requests no transform components for this
        // entity.
        Entity entity = GetEntity(TransformUsageFlags.None);

        var data = authoring.Data;
        AddComponent(entity,data);
    }
}
