/*
 * A colored grid effect at a position, with minimum and outer radius, intensity and id.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSGridColorEffectComponentData : IComponentData
{
    public Vector3 Position;
    public float MinRadius;
    public float Radius;
    public Color Color;
    public float Intensity;
    public GridColorEffectId Id;
}
