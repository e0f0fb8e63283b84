using Unity.Entities;

/// <summary>
/// Failsafe marker for an entity that survived DestroyEntity: it counts as no longer alive.
/// </summary>
public struct EntityIsMarkedToBeDestroyed : IComponentData
{
}
