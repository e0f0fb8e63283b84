/*
 * Data for movement along a set direction within a speed range; runtime-only fields track starting
 * outside the arena, time spent outside and first entry.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;

[Serializable]
public struct ECSDirectionalWalker_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;

    [UnityEngine.Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

    public float3 Direction;

    [NonSerialized]
    public bool _startedOutsideArena;
    [NonSerialized]
    public float _timePassedOutsideArena;
    [NonSerialized]
    public bool _hasEnterArenaOnce;

}
