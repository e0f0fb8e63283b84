/*
 * Holds the authoring side of an enemy ship: inspector values and object references, the component
 * struct they are baked into, and the baker. The baker copies Data, turns the GameObject
 * references into entity references, and appends one buffer element per mesh renderer so that
 * ECSEnemyShipSystem can recolour each mesh. NonSerialized fields are runtime state that starts at
 * default values.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.CodeGeneratedJobForEach;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Extensions;
using Unity.Physics.Systems;
using Unity.Rendering;
using Unity.Scenes;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

public class ECSEnemyShip : MonoBehaviour
{
    public ECSEnemyShip_ComponentData Data;

    public MeshRenderer[] MeshRefs;

    public GameObject OrientationCenter;
    public GameObject CenterRoot;

    public GameObject OverrideFragments;
    /// <summary>
    /// Reset runs when the component is added or reset in the editor; it gives white colours, one
    /// hit point and fragments on death.
    /// </summary>
    private void Reset()
    {
        Data.PrimaryShipColor = Color.white;
        Data.EmmissiveShipColor = Color.white ;

        Data.Health= 1;
        Data.SpawnsFragmentsOnDeath = true;
    }

 
}

[System.Serializable]
public struct ECSEnemyShip_ComponentData : IComponentData

{
    [ColorUsage(true, true)]
    public Color EmmissiveShipColor;
    public Color PrimaryShipColor;

    public static readonly Color SpawnColor = new Color(0.4f, 0.4f, 0.4f, 0.5f);

    /// <summary>
    /// State defaults to Spawning, the first enum member, so every baked ship starts the spawn
    /// sequence.
    /// </summary>
    [NonSerialized]
    public ShipStateId State;

    public Entity OrientationCenter;
    public Entity CenterRoot;

    [NonSerialized]
    public float TimeSpawned;

    /// <summary>
    /// Length in seconds of the spawn animation, measured from TimeSpawned.
    /// </summary>
    public float StandStillOnSpawnDuration;

    public int Health;

    public bool SpawnsFragmentsOnDeath;

    public Entity OverrideFragments;

    [NonSerialized]
    public float AutomaticTimer;

    [NonSerialized]
    public bool CanBeTargeted;

    public enum ShipStateId
    {
        Spawning,
        SpawnAnimation,
        AutomaticReadyAfterTime,
        Ready,
        IsBecomingDestroyed,
    }

}


public class ECSEnemyShip_Baker : Baker<ECSEnemyShip>
{
    public override void Bake(ECSEnemyShip authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);



        var data = authoring.Data;

        data.OrientationCenter = GetEntity(authoring.OrientationCenter,TransformUsageFlags.Dynamic);
        data.CenterRoot = GetEntity(authoring.CenterRoot, TransformUsageFlags.Dynamic);

        // Without an override object, the field keeps the value copied from Data.
        if (authoring.OverrideFragments != null)
            data.OverrideFragments = GetEntity(authoring.OverrideFragments, TransformUsageFlags.Dynamic);

        AddComponent(entity, data);

        AddBuffer<ECSEnemyShipMeshBuffer>(entity);
        
        // Each renderer becomes an entity with dynamic transforms, and its reference is stored in
        // the ship's buffer.
        for (int i = 0; i < authoring.MeshRefs.Length; i++)
        {
            var mesh = GetEntity(authoring.MeshRefs[i], TransformUsageFlags.Dynamic);
            AppendToBuffer(entity, new ECSEnemyShipMeshBuffer
            {
                MeshRef = mesh
            });
        }
    }
}
