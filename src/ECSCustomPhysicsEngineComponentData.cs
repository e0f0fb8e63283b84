/*
 * Engine settings: sub-step count, 2D gravity, and the m_raint center point and radius.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct ECSCustomPhysicsEngineComponentData : IComponentData
{
    public uint m_sub_steps;
    public float2 m_gravity;
    public float2 m_raint_center;
    public float m_raint_radius;
}
