/*
 * Buffer element holding one entity reference in a generator's pool.
 */
using Unity.Entities;

public struct ECSGeneratorPoolBuffer : IBufferElementData
{
    public Entity EntityRef;
}
