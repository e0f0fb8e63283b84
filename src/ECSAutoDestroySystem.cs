/*
 * Counts down each auto-destroy timer by the world's frame delta in the late simulation group, and
 * queues destruction of expired entities on the end-of-simulation command buffer.
 */
using Unity.Entities;
using UnityEngine.Scripting;

[RequireMatchingQueriesForUpdate]
[UpdateInGroup(typeof(LateSimulationSystemGroup))]
public partial class ECSAutoDestroySystem: SystemBase
{
	private ECSFragmentManagerSystem ECSFragmentManagerSystemRef;
	private EndSimulationEntityCommandBufferSystem EndSimulationEntityCommandBufferSystemRef;

	[Preserve]
	protected override void OnCreate()
	{
		base.OnCreate();
		ECSFragmentManagerSystemRef = World.GetExistingSystemManaged<ECSFragmentManagerSystem>();
		EndSimulationEntityCommandBufferSystemRef = World.GetExistingSystemManaged<EndSimulationEntityCommandBufferSystem>();
	}

	[Preserve]
	protected override void OnUpdate()
	{
		// Commands recorded here play back when that system updates, so expiring entities remain
		// alive for the rest of this frame.
		var frameCmd = EndSimulationEntityCommandBufferSystemRef.CreateCommandBuffer();

		int counter = 0;
		float deltaTime = Time.DeltaTime;
		
		Entities
			.WithAll<ECSAutoDestroyComponentData>()
			.ForEach(
				(ref ECSAutoDestroyComponentData autoDestroy, in Entity entity) =>
				{
					// deltaTime is the world's scaled step; an entity expiring this frame is
					// destroyed once, since playback happens after this loop.
					autoDestroy.Time -= deltaTime;
					// A timer that reaches exactly zero also counts as expired.
					if (autoDestroy.Time <= 0f)
					{
						counter++;
						frameCmd.DestroyEntity(entity);
					}
				})
			.Run();
	}
}
