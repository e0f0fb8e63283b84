/*
 * Per-axis scale bounds and speed, plus a runtime-only Initialized flag.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSTransformScaleComponentData : IComponentData
{
    public Vector3 MinScale;
    public Vector3 MaxScale;
    public Vector3 Speed;
    [NonSerialized]
    public bool Initialized;
}
