/*
 * Completes every job handle gathered in Handles and then empties the list, on each update in the
 * group before physics and ahead of BuildPhysicsWorld, so those jobs finish before the physics
 * world is built.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Entities;
using Unity.Jobs;
using Unity.Physics.Systems;
using UnityEngine.Scripting;

[BurstCompile, UpdateInGroup(typeof(BeforePhysicsSystemGroup)), UpdateBefore(typeof(BuildPhysicsWorld))]
public partial class ECSPhysicsJobs : SystemBase
{
    #region Public Variables

    public List<JobHandle> Handles = new();

    #endregion

    #region Unity Functions

    [Preserve]
    protected override void OnCreate()
    {
        base.OnCreate();
    }

    [Preserve]
    protected override void OnUpdate()
    {
        for (int i = 0; i < Handles.Count; i++)
            Handles[i].Complete();

        Handles.Clear();
    }

    #endregion
}
