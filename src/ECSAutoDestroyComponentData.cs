/*
 * Holds a single time value for entities meant to be destroyed automatically.
 */
using System;
using Unity.Entities;
[Serializable]
public struct ECSAutoDestroyComponentData : IComponentData
{
    public float Time;
}
