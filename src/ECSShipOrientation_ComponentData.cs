using System;
using Unity.Entities;

/// <summary>
/// Marks a ship part that ECSShipOrientationSystem turns toward the player every frame.
/// </summary>
[Serializable]
public struct ECSShipOrientation_ComponentData : IComponentData
{
}
