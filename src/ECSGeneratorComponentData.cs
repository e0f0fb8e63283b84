/*
 * Spawner settings: min and max enemy count and spawn distance, delay between spawns, stand-still
 * time, plus the front offset, force range and radius of an appearing explosion.
 */
using System;
using Unity.Entities;
using UnityEngine;

[Serializable]
public struct ECSGeneratorComponentData : IComponentData
{
    public int Min_NumberOfEnemiesToSpawn;
    public int Max_NumberOfEnemiesToSpawn;
    public float Min_SpawnDistance;
    public float Max_SpawnDistance;
    public float DelayBetweenSpawns;
    public float StandStillOnSpawnDuration;

    [Header("Appearing Explosion")]
    public float ExplosionFrontOffset;
    public float ExplosionForceMin;
    public float ExplosionForceMax;
    public float ExplosionRadius;
}
