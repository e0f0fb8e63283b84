/*
 * Spawns enemy ships in bulk for performance testing, always through
 * ECSManagerSystem.SpawnEnemyShip. The system disables itself on creation, so it updates only once
 * other code sets Enabled to true. While running, and only when a prefab library singleton exists,
 * it spawns one random ship type on a ring around the origin each time a countdown runs out. After
 * Space is pressed, it also spawns a 20 by 20 grid of test ships.
 */
using System;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Physics;
using UnityEngine;
using Unity.Physics.Systems;
using UnityEngine.Scripting;
using System.Collections.Generic;
using Random = Unity.Mathematics.Random;

[BurstCompile]
public partial class ECSTestPerfomanceSystem : SystemBase
{

    private Random RandomRef;

    private FixedStepSimulationSystemGroup FixedStepSimulation;
    private ECSManagerSystem ECSManagerSystemRef;

    public const float PhysicsFPS = 30;

    private bool SpawnNext = false;
    private bool DestroyNext = false;

    private float counter;
    private float lastcounter;
    private float Timer;


    #region Optimize

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();

        FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
        ECSManagerSystemRef = World.GetExistingSystemManaged<ECSManagerSystem>();


        // Starts disabled, so OnUpdate does nothing until another system or script enables it.
        this.Enabled = false;


    }


    #endregion

    #region On Update

    [Preserve]
    protected override void OnUpdate()
    {


        // The press is latched in a flag and consumed inside the library check, so a press made
        // before the library singleton exists is kept until it appears.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            SpawnNext = true;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            DestroyNext = true;
        }


        if (SystemAPI.TryGetSingleton(out ECSPrefabLibraryComponentData PrefabsLibrary) && SystemAPI.TryGetSingletonEntity<ECSPrefabLibraryComponentData>(out Entity LibraryEntity))
        {


            #region Perfomance Test

            // Timer starts at zero, so the first update with a library spawns a ship immediately.
            Timer -= SystemAPI.Time.DeltaTime;

            if (Timer <= 0)
            {

                List<Entity> prefabs = new List<Entity>();

                prefabs.Add(PrefabsLibrary.FollowerShip);
                prefabs.Add(PrefabsLibrary.FastFollowerShip);
                prefabs.Add(PrefabsLibrary.AcceleratorShip);
                prefabs.Add(PrefabsLibrary.DasherShip);
                prefabs.Add(PrefabsLibrary.DirectionalWalkerShip);
                prefabs.Add(PrefabsLibrary.ExploderLargeShip);
                prefabs.Add(PrefabsLibrary.ExploderShip);
                prefabs.Add(PrefabsLibrary.GeneratorShip);
                prefabs.Add(PrefabsLibrary.GridWalkerFranticShip);
                prefabs.Add(PrefabsLibrary.GridWalkerShip);
                prefabs.Add(PrefabsLibrary.HopperShip);
                prefabs.Add(PrefabsLibrary.MultiDasherShip);
                prefabs.Add(PrefabsLibrary.RoamerPurpleStarShip);
                prefabs.Add(PrefabsLibrary.RotatorShip);
                prefabs.Add(PrefabsLibrary.SplitterAcceleratorShip);


                // The integer overload of Range excludes the maximum, so each of the 15 listed
                // prefabs has an equal chance.
                Entity prefab = prefabs[UnityEngine.Random.Range(0, prefabs.Count)];

                // A random sphere point is flattened onto the XZ plane, renormalised and scaled by
                // an integer radius of 20 to 29. For example, (0.6, 0.8, 0) becomes (1, 0, 0) and
                // then (25, 0, 0). A point straight up or down normalises to zero and spawns at
                // the origin.
                Vector3 pos = UnityEngine.Random.onUnitSphere;
                pos.y = 0;
                pos.Normalize();
                pos *= UnityEngine.Random.Range(20, 30);


                ECSManagerSystemRef.SpawnEnemyShip(prefab, pos, quaternion.identity, true);


                // Because Timer loses a whole frame's delta each update, any frame longer than 5
                // ms spawns a ship, giving about one ship per frame.
                Timer = 0.005F;
            }


            if (SpawnNext)
            {
                // Cleared before spawning so one key press yields exactly one grid.
                SpawnNext = false;



                for (int i = 0; i < 20; i++)
                {


                    for (int j = 0; j < 20; j++)
                    {

                        // Produces 400 ships spaced 3 units apart, with x and z each running from
                        // -30 to 27.
                        ECSManagerSystemRef.SpawnEnemyShip(PrefabsLibrary.TestShip, new float3(-30, 0, -30) + new float3(i * 3, 0, j * 3), quaternion.identity, true);

                    }
                }

            }


            #endregion


        }
    }

    #endregion




}
