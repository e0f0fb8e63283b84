/*
 * Loot entity data: type, value, pull speed multiplier, pickup distance, and a runtime-only pulled
 * flag.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSLootComponentData : IComponentData
{
    public ECSLootType Id;
    public int Value;
    public float PullSpeedMultiplier;
    public float AcceptableDistanceFromPlayerToGetPicked;

    [NonSerialized]
    public bool IsPulled;
}
