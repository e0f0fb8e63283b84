/*
 * Gives a custom-physics entity a sphere collider described by one radius.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSCustomPhysicsSphereColliderComponentData : IComponentData
{
    public float radius;
}
