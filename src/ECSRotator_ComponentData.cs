/*
 * Settings for an entity that circles a centre at a radius that fluctuates in amplitude and
 * frequency while moving toward the player. The fields under For Debugging hold its running
 * values: current radius, elapsed time, centre, rotation speed and target.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct ECSRotator_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;
    [Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

    [Header("Rotator Specs")]
    public float Radius;
    public float FluctuationAmplitude;
    public float FluctuationFrequency;
    public float SpeedTowardsPlayer;

    [Header("For Debugging")]
    public float CurrentRadius;
    public float TimePassed;
    public float3 Center;
    public float RotationSpeed;
    public float3 TargetPos;
}
