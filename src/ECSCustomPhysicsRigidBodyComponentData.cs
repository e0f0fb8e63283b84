/*
 * Rigid bodies are Dynamic or Static; only the type is authored and saved, while 2D position, last
 * position and acceleration exist only at runtime.
 */
using System;
using Unity.Entities;
using UnityEngine;

public enum ECSCustomPhysicsRigidBodyType
{
    Dynamic,
    Static,
}

[Serializable]
public struct ECSCustomPhysicsRigidBodyComponentData : IComponentData
{
    public ECSCustomPhysicsRigidBodyType Type;

    [NonSerialized]
    public Vector2 position;
    [NonSerialized]
    public Vector2 position_last;
    [NonSerialized]
    public Vector2 acceleration;
}
