/*
 * Per-entity acceleration and speed settings; fields marked NonSerialized are runtime state that
 * Unity does not save, so a default-initialized component starts them at zero or false.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSAccelerator_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;
    [Header("Acceleration")]
    public bool CanAccelerate;
    public float Acceleration;

    [NonSerialized]
    public float MaxSpeed;
    public float NonAccelerationMovementSpeed;

    [Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;
}
