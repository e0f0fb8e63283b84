/*
 * Rotation speed per axis with random per-axis multiplier bounds; the final angles and multipliers
 * are runtime-only state.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSTransformRotationComponentData : IComponentData
{
    public Vector3 AnglesSpeed;
    [NonSerialized]
    public Vector3 FinalAngles;
    [NonSerialized]
    public Vector3 FinalMultipliers;
    public Vector3 RandomMultiplerPerAngleMin;
    public Vector3 RandomMultiplerPerAngleMax;
    [NonSerialized]
    public bool Initialized;
}
