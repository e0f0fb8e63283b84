/*
 * Force-field state, Enter or Exit, with start and end force multipliers, a time length and
 * state-change time.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSForceFieldShipComponentData : IComponentData
{
    public enum ForceFieldStateId
    {
        Enter,
        Exit,
    }
    public float EndForceMultiplier;
    public float StartForceMultiplier;
    public float TimeLength;
    public ForceFieldStateId Id;
    public float TimeChangedState;
}
