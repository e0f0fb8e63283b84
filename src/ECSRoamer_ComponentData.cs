/*
 * Movement data for a roaming entity: a speed with min and max bounds, random turns at set
 * intervals, and a timed border maneuver. The Header attributes only group fields in the Unity
 * inspector. The fields under For Debugging hold live state such as timers, directions and the
 * current State, and are left visible for inspection.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct ECSRoamer_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;
    [Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

    [Header("Roaming")]
    public float RandomRotationAngle;
    public float RandomRotationInterval;

    [Header("Boarder Maneuvering")]
    public float BoarderManeuverDuration;

    [Header("For Debugging")]
    public State CurrentState;
    public float CurrentRoamingAngle;
    public float TimePassed_ChangeRoamingAngle;
    public float TimePassed_BoarderManeuver;
    public float3 CurrentDirection;
    public float TimePassed_CheckOutsideArena;
    public float3 RandomPosInsideArena;
    public float3 StartingDirection;
    public float3 ReflectedDirection;
    public float3 PreviousManeuverNormal;

    /// <summary>
    /// Roaming is 0, so a component that has not been set starts in Roaming.
    /// </summary>
    public enum State
    {
        Roaming,
        BoarderManeuver,
        ReturningToArena
    }
}
