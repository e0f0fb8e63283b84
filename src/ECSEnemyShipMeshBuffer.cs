/*
 * Buffer element listing mesh entities referenced by an enemy ship entity.
 */
using Unity.Entities;

public struct ECSEnemyShipMeshBuffer : IBufferElementData
{
    public Entity MeshRef;
}
