/*
 * Per-axis flags for locking X, Y and Z inertia.
 */
using System;
using Unity.Collections;
using Unity.Entities;

[Serializable]
public struct ECSInverseInertiaComponentData : IComponentData
{
    public bool LockX;
    public bool LockY;
    public bool LockZ;
}
