/*
 * Stores a three-component force vector for a black-hole ship entity.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSBlackholeShipComponentData : IComponentData
{
    public float3 Force;
}
