/*
 * Authoring components and bakers copy inspector-set data for a sphere collider and for engine
 * settings onto baked entities. A system visits every entity that has both a rigid body and a
 * sphere collider component.
 */
using Unity.Entities;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Mathematics;
using Unity.Burst;
using Unity.Jobs;
using Unity.Transforms;
using Unity.Collections;

public class ECSCustomPhysicsCollider : MonoBehaviour
{
	public ECSCustomPhysicsSphereColliderComponentData Data;

	void Reset()
	{
		// Reset runs when the component is added or reset in the editor, and it seeds a radius of
		// 10.
		Data.radius = 10;
	}
}

public class ECSCustomPhysicsSphereColliderBaker : Baker<ECSCustomPhysicsCollider>
{
	public override void Bake(ECSCustomPhysicsCollider authoring)
	{
		// With TransformUsageFlags.None, baking adds no transform components and the entity gets
		// only the copied data.
		Entity entity = GetEntity(TransformUsageFlags.None);
		AddComponent(entity, authoring.Data);
	}
}

public class ECSCustomPhysicsEngine : MonoBehaviour
{
	public ECSCustomPhysicsEngineComponentData Data;
	void Reset()
	{
		// The defaults are one sub-step, gravity of -9.81 along y, and zero and 100 for the
		// m_raint fields.
		Data.m_sub_steps = 1;
		Data.m_gravity = new Vector2(0, -9.81f);
		Data.m_raint_center = Vector2.zero;
		Data.m_raint_radius = 100;
	}
}

public class ECSCustomPhysicsEngineBaker : Baker<ECSCustomPhysicsEngine>
{
	public override void Bake(ECSCustomPhysicsEngine authoring)
	{
		Entity entity = GetEntity(TransformUsageFlags.None);
		AddComponent(entity, authoring.Data);
	}
}

[RequireMatchingQueriesForUpdate]
public partial class ECSCustomPhysicsEngineSystem : SystemBase
{
	[Preserve]
	protected override void OnCreate()
	{
		base.OnCreate();
	}
	[Preserve]
	protected override void OnUpdate()
	{
		var ecsb = new EntityCommandBuffer(Allocator.Temp);
		Entities.ForEach((ref ECSCustomPhysicsRigidBodyComponentData rigidBody, ref ECSCustomPhysicsSphereColliderComponentData collider, Entity entity) =>
		{
		}).Run();
		ecsb.Playback(World.EntityManager);
		ecsb.Dispose();
	}
	[Preserve]
	public ECSCustomPhysicsEngineSystem()
	{
	}
}
