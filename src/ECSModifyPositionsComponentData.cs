using System;
using Unity.Entities;

/// <summary>
/// Baked by ECSModifyPositions; ECSModifyPositionsSystem flattens every body without reading it.
/// </summary>
[Serializable]
public struct ECSModifyPositionsComponentData : IComponentData
{
}
