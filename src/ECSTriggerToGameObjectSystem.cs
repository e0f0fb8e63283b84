/*
 * Turns each trigger entity's collected contacts into enter and exit callbacks on a managed
 * TriggerCollisionBridge. On each update, a trigger whose Version has advanced moves its collected
 * buffer into a temporary buffer and its old temporary buffer into a previous-frame buffer. The
 * two sets are then compared in both directions. The results for all triggers go into shared flat
 * lists, indexed by a start and a size for each trigger. A plain loop after Run reads these lists
 * to call the callbacks, and then every list is disposed.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Graphics;
using Unity.Transforms;
using UnityEngine;

[RequireMatchingQueriesForUpdate]
public partial class ECSTriggerToGameObjectSystem : SystemBase{
    
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate() {
        base.OnCreate();
    }

    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate() {
        //Allocate the Enter/Exit lists
        NativeList<Entity> entityPerTrigger = new NativeList<Entity>(100, Allocator.TempJob);
        // Enter results sit in one flat mega list with parallel start and size lists, and entry i
        // of each belongs to entityPerTrigger[i]. Example: if trigger 0 adds 2 enters and trigger
        // 1 adds 3, the starts are 0 and 2 and the sizes are 2 and 3.
        NativeList<int> entityTriggerEnter_IndexStart = new NativeList<int>(100, Allocator.TempJob);
        NativeList<int> entityTriggerEnter_IndexSize = new NativeList<int>(100, Allocator.TempJob);
        NativeList<Entity> entityTriggerEnter_MegaList = new NativeList<Entity>(100, Allocator.TempJob);
        // Exit results use the same start and size layout over their own mega list.
        NativeList<int> entityTriggerExit_IndexStart = new NativeList<int>(100, Allocator.TempJob);
        NativeList<int> entityTriggerExit_IndexSize = new NativeList<int>(100, Allocator.TempJob);
        NativeList<Entity> entityTriggerExit_MegaList = new NativeList<Entity>(100, Allocator.TempJob);
        
        //Get the mega lists
        Entities
            .WithAll<ECSFastOptimizedTriggerComponentData>()
            .ForEach((ref ECSTriggerComponentData triggerData, 
                      DynamicBuffer<ECSTriggerCollectorBuffer> triggers, 
                      DynamicBuffer<ECSTriggerPreviousFrameCollectorBuffer> previousFrameTriggers, 
                      DynamicBuffer<ECSTriggerTemporaryFrameCollectorBuffer> temporaryTriggers, 
                      in ECSFastOptimizedTriggerComponentData optimized, 
                      Entity entity) => {
                //Has a new trigger collection frame been added ?
                if (triggerData.Version <= triggerData.LastTriggerVersion) {
                    // If Version has not advanced, this trigger's buffers are left untouched and
                    // it produces no enter or exit this update.
                    return;
                }
                // Recording the version here means the same collection is processed only once.
                triggerData.LastTriggerVersion = triggerData.Version;
                
                //Push back the Temporary to PreviousFrame
                previousFrameTriggers.Clear();
                // Order matters: the old temporary set becomes the previous set before it is
                // overwritten, so previousFrameTriggers holds the last processed collection.
                for (int i = 0; i < temporaryTriggers.Length; i++)
                {
                    ECSTriggerPreviousFrameCollectorBuffer previousFrameTrigger = new ECSTriggerPreviousFrameCollectorBuffer();
                    previousFrameTrigger.EntityRef = temporaryTriggers[i].EntityRef;
                    previousFrameTriggers.Add(previousFrameTrigger);
                }
                
                //Push back the collected triggers to Temporary
                temporaryTriggers.Clear();
                // The temporary buffer now takes this collection and becomes the current set
                // compared below. The collected buffer is cleared afterwards, so the next
                // collection starts empty.
                for (int i = 0; i < triggers.Length; i++)
                {
                    ECSTriggerTemporaryFrameCollectorBuffer temporaryTrigger = new ECSTriggerTemporaryFrameCollectorBuffer();
                    temporaryTrigger.EntityRef = triggers[i].EntityRef;
                    temporaryTriggers.Add(temporaryTrigger);
                }
                
                //Clear the collected triggers
                triggers.Clear();
                // The entity is appended once for each processed trigger, so its index lines up
                // with the start and size entries added just after.
                entityPerTrigger.Add(entity);

                //Enter
                entityTriggerEnter_IndexStart.Add(entityTriggerEnter_MegaList.Length);
                // An entity has entered when it is in the current set but not the previous one.
                // Example: previous {A,B} and current {B,C} give enter C and exit A. Duplicates in
                // the current set are each reported.
                int countEnter = 0;
                for (int i = 0; i < temporaryTriggers.Length; i++)
                {
                    if (IsEntityInBuffer(previousFrameTriggers, temporaryTriggers[i].EntityRef) == false)
                    {
                        entityTriggerEnter_MegaList.Add(temporaryTriggers[i].EntityRef);
                        countEnter++;
                    }
                }
                entityTriggerEnter_IndexSize.Add(countEnter);

                //Exit
                entityTriggerExit_IndexStart.Add(entityTriggerExit_MegaList.Length);
                // Exit is the reverse check: the entity was present in the last collection and is
                // absent now.
                int countExit = 0;
                for (int i = 0; i < previousFrameTriggers.Length; i++)
                {
                    if (IsEntityInBuffer(temporaryTriggers, previousFrameTriggers[i].EntityRef) == false)
                    {
                        entityTriggerExit_MegaList.Add(previousFrameTriggers[i].EntityRef);
                        countExit++;
                    }
                }
                entityTriggerExit_IndexSize.Add(countExit);
            })
            .Run();

        //Invoke the Enter/Exit callbacks
        for (int i = 0; i < entityPerTrigger.Length; i++)
        {
            // A trigger without a TriggerCollisionBridge is skipped, but its results still occupy
            // index i, so the lists stay aligned.
            TriggerCollisionBridge bridge = EntityManager.HasComponent<TriggerCollisionBridge>(entityPerTrigger[i]) ? EntityManager.GetComponentObject<TriggerCollisionBridge>(entityPerTrigger[i]) : null;
            if (bridge == null)
            {
                continue;
            }
            // startEnter + j walks only this trigger's slice of the enter mega list.
            int startEnter = entityTriggerEnter_IndexStart[i];
            int sizeEnter = entityTriggerEnter_IndexSize[i];
            for (int j = 0; j < sizeEnter; j++)
            {
                Entity trigger = entityTriggerEnter_MegaList[startEnter + j];
                // Each delegate is checked for null on every call, so a bridge may set only one of
                // the two.
                if (bridge.OnTriggerEnter != null)
                {
                    bridge.OnTriggerEnter(trigger);
                }    
            }
            
            int startExit = entityTriggerExit_IndexStart[i];
            int sizeExit = entityTriggerExit_IndexSize[i];
            for (int j = 0; j < sizeExit; j++)
            {
                Entity trigger = entityTriggerExit_MegaList[startExit + j];
                if (bridge.OnTriggerExit != null)
                {
                    bridge.OnTriggerExit(trigger);
                }    
            }
        }
        
        //Dispose
        entityPerTrigger.Dispose();
        // Disposal comes after the callback loop, which reads from these lists.
        entityTriggerEnter_IndexStart.Dispose();
        entityTriggerEnter_IndexSize.Dispose();
        entityTriggerEnter_MegaList.Dispose();
        entityTriggerExit_IndexStart.Dispose();
        entityTriggerExit_IndexSize.Dispose();
        entityTriggerExit_MegaList.Dispose();
    }

    /// <summary>
    /// Linear scan, so each set comparison costs the product of the two buffer lengths. There are
    /// two overloads because the buffer element types differ.
    /// </summary>
    private static bool IsEntityInBuffer(in DynamicBuffer<ECSTriggerTemporaryFrameCollectorBuffer> buffer, Entity entity)
    {
        for (int i = 0; i < buffer.Length; i++)
        {
            if (buffer[i].EntityRef == entity)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Same scan for the previous-frame buffer type. It returns false for an empty buffer.
    /// </summary>
    private static bool IsEntityInBuffer(in DynamicBuffer<ECSTriggerPreviousFrameCollectorBuffer> buffer, Entity entity)
    {
        for (int i = 0; i < buffer.Length; i++)
        {
            if (buffer[i].EntityRef == entity)
            {
                return true;
            }
        }
        return false;
    }
}
