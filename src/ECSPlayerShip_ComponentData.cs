/*
 * Player ship movement speed and its three-component direction vector.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSPlayerShip_ComponentData : IComponentData
{
    public float MovementSpeed;
    public float3 Direction;
}
