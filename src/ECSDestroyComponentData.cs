using System;
using Unity.Entities;

/// <summary>
/// Marks an entity that ECSDestroy.DestroyAllSceneObjects removes when the session ends.
/// </summary>
[Serializable]
public struct ECSDestroyComponentData : IComponentData
{
}
