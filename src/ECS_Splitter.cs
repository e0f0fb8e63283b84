/*
 * Splitter settings: an explosion force range, a radius, an entity to spawn and a ready timer,
 * plus a dynamic buffer of Entity references.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSSplitterComponentData : IComponentData
{
    public float ExplosionForceMin;
    public float ExplosionForceMax;
    public float ExplosionRadius;
    public Entity Spawn;
    public float ReadyTimer;
}

public struct ECSSplitterTransformArray : IBufferElementData
{
    public Entity EntityRef;
}
