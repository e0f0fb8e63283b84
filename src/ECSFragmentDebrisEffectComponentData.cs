/*
 * Force range and radius for a fragment debris explosion effect.
 */
using System;
using Unity.Entities;

[Serializable]
public struct ECSFragmentDebrisEffectComponentData : IComponentData
{
    public float ExplosionForceMin;
    public float ExplosionForceMax;
    public float ExplosionRadius;
}
