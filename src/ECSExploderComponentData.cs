/*
 * Explosion data: an authored radius, shake duration and rotation center entity, plus runtime-only
 * shake state and the damage details recorded for the explosion.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSExploderComponentData : IComponentData
{
    public float Radius;

    /// <summary>
    /// Runtime-only flag, so a default-initialized component starts as not exploded.
    /// </summary>
    [NonSerialized]
    public bool HasExploded;

    [NonSerialized]
    public float IsShaking;
    [NonSerialized]
    public float TimeStartedShaking;
    [NonSerialized]
    public Unity.Mathematics.float3 PositionAtShake;
    public float ShakeDuration;

    // Damage at explosion
    [NonSerialized]
    public int DamageAmount;
    [NonSerialized]
    public bool DropLoot;
    [NonSerialized]
    public WeaponId WeaponId;
    [NonSerialized]
    public Vector3 DamageFromPosition;
    [NonSerialized]
    public float DamageRadius;

    public Entity RotationCenter;
}
