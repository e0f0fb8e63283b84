/*
 * Speed range for an entity that follows, with a runtime-only Initialized flag.
 */
using System;
using Unity.Entities;
[Serializable]
public struct ECSFollower_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;

    [UnityEngine.Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

}
