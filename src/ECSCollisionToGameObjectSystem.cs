/*
 * Each update, this turns per-entity collision buffers into enter and exit events for managed
 * scripts. For each matching entity whose Version has moved past LastVersion, it shifts three
 * buffers one step: temporary becomes previous, and the current collisions become temporary. It
 * then compares temporary with previous. Entities found only in temporary count as enters, and
 * entities found only in previous count as exits. The results go into flat temp lists addressed by
 * a per-entity start and size, and after the synchronous Run a managed loop calls the
 * TriggerCollisionBridge callbacks.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

[RequireMatchingQueriesForUpdate]
public partial class ECSCollisionToGameObjectSystem : SystemBase
{
    protected override void OnCreate()
    {
        base.OnCreate();
    }

    protected override void OnUpdate()
    {
        // Position j here lines up with position j in each IndexStart and IndexSize list, because
        // the lambda adds exactly one entry to each per processed entity.
        var entityPerCollision = new NativeList<Entity>(100, Allocator.Temp);

        var entityCollisionEnter_IndexStart = new NativeList<int>(100, Allocator.Temp);
        var entityCollisionEnter_IndexSize = new NativeList<int>(100, Allocator.Temp);
        var entityCollisionEnter_MegaList = new NativeList<Entity>(100, Allocator.Temp);

        var entityCollisionExit_IndexStart = new NativeList<int>(100, Allocator.Temp);
        var entityCollisionExit_IndexSize = new NativeList<int>(100, Allocator.Temp);
        var entityCollisionExit_MegaList = new NativeList<Entity>(100, Allocator.Temp);

        Entities.ForEach((Entity entity, ref ECSCollisionComponentData CollisionData, DynamicBuffer<ECSCollisionCollectorBuffer> Collisions,
            DynamicBuffer<ECSCollisionPreviousFrameCollectorBuffer> previousFrameCollisions,
            DynamicBuffer<ECSCollisionTemporaryFrameCollectorBuffer> temporaryCollisions,
             in ECSFastOptimizedTriggerComponentData optimized) =>
        {
            // Entities whose Version has not advanced are skipped completely, so their buffers
            // keep their contents and they produce no events this update.
            if (CollisionData.Version <= CollisionData.LastVersion)
                return;

            // Recording the version here means the same collision data is not diffed again until
            // Version increases.
            CollisionData.LastVersion = CollisionData.Version;

            //Copy all collisions to old frame.
            previousFrameCollisions.Clear();
            // Previous must be filled from temporary before temporary is overwritten below;
            // swapping these two steps would lose the last processed set, and every collision
            // would look like an enter.
            for (int i = 0; i < temporaryCollisions.Length; i++)
            {
                var previousFrameCollision = new ECSCollisionPreviousFrameCollectorBuffer();
                previousFrameCollision.EntityRef = temporaryCollisions[i].EntityRef;
                previousFrameCollisions.Add(previousFrameCollision);
            }
            temporaryCollisions.Clear();

            //Move all collisions to temporaryFrame
            for (int i = 0; i < Collisions.Length; i++)
            {
                var temporaryCollision = new ECSCollisionTemporaryFrameCollectorBuffer();
                temporaryCollision.EntityRef = Collisions[i].EntityRef;
                temporaryCollisions.Add(temporaryCollision);
            }
            // Collisions is emptied so the next version starts collecting from scratch.
            Collisions.Clear();

            //Check Enter Indexes
            entityPerCollision.Add(entity);
            // The start offset is taken before any enters are added. For example, if the mega list
            // already holds 3 entries and this entity has 2 enters, start is 3 and size is 2, so
            // the managed loop reads slots 3 and 4.
            entityCollisionEnter_IndexStart.Add(entityCollisionEnter_MegaList.Length);

            //Check index size enter
            var collisionsEnter = 0;
            for (int i = 0; i < temporaryCollisions.Length; i++)
            {
                // The check is a linear scan for each element, so the cost grows with the product
                // of the two buffer lengths, and a duplicated entity in temporary produces one
                // enter per copy.
                if (!IsEntityInBuffer(previousFrameCollisions, temporaryCollisions[i].EntityRef))
                {
                    entityCollisionEnter_MegaList.Add(temporaryCollisions[i].EntityRef);
                    collisionsEnter++;
                }
            }
            entityCollisionEnter_IndexSize.Add(collisionsEnter);


            //Check Exit Indexes
            entityCollisionExit_IndexStart.Add(entityCollisionExit_MegaList.Length);

            //Check index size Exit
            var collisionsExit = 0;
            for (int i = 0; i < previousFrameCollisions.Length; i++)
            {
                // This is the reverse check: an entity present last time but missing now counts as
                // an exit.
                if (!IsEntityInBuffer(temporaryCollisions, previousFrameCollisions[i].EntityRef))
                {
                    entityCollisionExit_MegaList.Add(previousFrameCollisions[i].EntityRef);
                    collisionsExit++;
                }
            }
            entityCollisionExit_IndexSize.Add(collisionsExit);

        }).Run();

        // Convert and send to regular managed scripts
        for (int j = 0; j < entityPerCollision.Length; j++)
        {
            // Entities without a bridge component still have packed events, but those events are
            // skipped here.
            var bridge = EntityManager.HasComponent<TriggerCollisionBridge>(entityPerCollision[j]) ? EntityManager.GetComponentObject<TriggerCollisionBridge>(entityPerCollision[j]) : null;
            if (bridge != null)
            {
                //OnCollisionEnter
                {
                    var indexStart = entityCollisionEnter_IndexStart[j];
                    var indexSize = entityCollisionEnter_IndexSize[j];
                    for (int i = 0; i < indexSize; i++)
                    {
                        var entity = entityCollisionEnter_MegaList[indexStart + i];
                        // The null-conditional call means a bridge with no subscriber is skipped
                        // without error.
                        bridge.OnCollisionEnter?.Invoke(entity);
                    }
                }
                //OnCollisionExit
                {
                    var indexStart = entityCollisionExit_IndexStart[j];
                    var indexSize = entityCollisionExit_IndexSize[j];
                    for (int i = 0; i < indexSize; i++)
                    {
                        var entity = entityCollisionExit_MegaList[indexStart + i];
                        bridge.OnCollisionExit?.Invoke(entity);
                    }
                }
            }
        }

        // Every temp list is disposed at the end of each update.
        entityPerCollision.Dispose();
        entityCollisionEnter_IndexStart.Dispose();
        entityCollisionEnter_IndexSize.Dispose();
        entityCollisionEnter_MegaList.Dispose();

        entityCollisionExit_IndexStart.Dispose();
        entityCollisionExit_IndexSize.Dispose();
        entityCollisionExit_MegaList.Dispose();
    }

    /// <summary>
    /// The two overloads differ only in buffer element type. Each returns at the first match and
    /// returns false for an empty buffer.
    /// </summary>
    private static bool IsEntityInBuffer(in DynamicBuffer<ECSCollisionTemporaryFrameCollectorBuffer> buffer, Entity entity)
    {
        for (int i = 0; i < buffer.Length; i++)
        {
            if (buffer[i].EntityRef == entity)
                return true;
        }
        return false;
    }
    private static bool IsEntityInBuffer(in DynamicBuffer<ECSCollisionPreviousFrameCollectorBuffer> buffer, Entity entity)
    {
        for (int i = 0; i < buffer.Length; i++)
        {
            if (buffer[i].EntityRef == entity)
                return true;
        }
        return false;
    }
}
