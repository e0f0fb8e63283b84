/*
 * Grid-walker data: a speed range, the distance before switching among left, right, up and down,
 * and rotation start distance and speed.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct ECSGridWalker_ComponentData : IComponentData
{
    [NonSerialized]
    public bool Initialized;
    public enum Direction
    {
        left,
        right,
        up,
        down,
    }

    [UnityEngine.Header("Speed")]
    public float MovementSpeed;
    public float MinMovementSpeed;
    public float MaxMovementSpeed;

    [UnityEngine.Header("GridWalker Specs")]
    public float DistanceToTravelBeforeChangingDirection;

    [UnityEngine.Header("Rotations")]
    public float DistanceToStartRotatingTowardsNewDirection;
    public float RotationalSpeed;

    /// <summary>
    /// Fields under this header are serialized and shown in the inspector even though they hold
    /// walk progress, the current direction with its target and the previous position.
    /// </summary>
    [UnityEngine.Header("For Debugging")]
    public bool IsTravellingForDistance;
    public float DistanceTravelled;
    public bool CanUpdateTarget;
    public float DistanceTravelledToStartRotation;
    public (Direction direction, Vector3 target) CurrentDirection;
    public float3 PreviousPos;
}
