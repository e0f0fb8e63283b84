/*
 * Settings and runtime state for a dashing entity: the speed range, dash specs and multidash
 * counts are authored, while timers, target position, direction, counter and state are
 * NonSerialized and start at their defaults.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSDasher_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;

    /// <summary>
    /// Dash phases; a default-initialized component has State None, the first member with value 0,
    /// until other code assigns a phase.
    /// </summary>
    public enum DashState
    {
        None,
        BeginShake,
        Dash,
        Idle
    }

    [UnityEngine.Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

    [UnityEngine.Header("Basic Dash Specs")]
    public float DashingSpeedMultiplie;
    public float ActivationRange;
    public float DashingDuration;
    public float MainCooldown;
    public float ShakeDuration;

    [UnityEngine.Header("Multidash Specs")]
    public int NumberOfDashes;
    public float BetweenDashesCooldown;

    [NonSerialized]
    public float TimePassed;
    [NonSerialized]
    public bool IsMultiDashing;
    [NonSerialized]
    public float DashTimer;
    [NonSerialized]
    public float3 DashToPosition;
    [NonSerialized]
    public float3 DirectionToDashPosition;
    [NonSerialized]
    public int DashCounter;
    [NonSerialized]
    public float TimeDashShakeStarted;
    [NonSerialized]
    public DashState State;
    [NonSerialized]
    public float3 PositionAtStartShake;
}
