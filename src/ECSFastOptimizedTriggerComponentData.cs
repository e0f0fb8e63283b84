using Unity.Entities;

/// <summary>
/// Tag on a bound manual entity: asks ECSTriggerToGameObjectSystem and
/// ECSCollisionToGameObjectSystem to turn its overlap events into bridge callbacks.
/// </summary>
public struct ECSFastOptimizedTriggerComponentData : IComponentData
{
}
