/*
 * Per-entity buffers of collected entity references (current, previous-frame and temporary), plus
 * component data holding one collision's flag, impulse and contact point and two version counters.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

public struct ECSCollisionCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}

public struct ECSCollisionPreviousFrameCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}

public struct ECSCollisionTemporaryFrameCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}

[Serializable]
public struct ECSCollisionComponentData : IComponentData
{
    /// <summary>
    /// Every field of this component is runtime-only and never saved by Unity, so none can be set
    /// in the inspector.
    /// </summary>
    [NonSerialized]
    public bool HasCollision1;
    [NonSerialized]
    public float Impulse1;
    [NonSerialized]
    public float3 CollisionPoint1;

    [NonSerialized]
    public uint LastVersion;   // Version of data during previous simulation frame.
    [NonSerialized]
    public uint Version;
}
