/*
 * Trigger bookkeeping: two runtime-only uint version counters, plus three Entity buffers holding
 * the current, previous and temporary per-frame collections.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSTriggerComponentData : IComponentData
{
    [NonSerialized]
    public uint Version;
    [NonSerialized]
    public uint LastTriggerVersion;
}

public struct ECSTriggerCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}

public struct ECSTriggerPreviousFrameCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}

public struct ECSTriggerTemporaryFrameCollectorBuffer : IBufferElementData
{
    public Entity EntityRef;
}
