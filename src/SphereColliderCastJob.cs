/*
 * Job that casts a sphere of radius Size from Center along +y with zero distance, collecting
 * colliders that overlap the sphere and pass Filter into Hits.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;

[BurstCompile]
public struct SphereColliderCastJob : IJob
{
	[ReadOnly] public float3 Center;
	[ReadOnly] public quaternion Orientation;
	[ReadOnly] public float Size;

	[ReadOnly] public CollisionWorld CollisionWorldRef;
	[ReadOnly] public CollisionFilter Filter;

	public NativeList<ColliderCastHit> Hits;

	public void Execute()
	{
		CollisionWorldRef.SphereCastAll(Center, Size, new float3(0, 1.0F, 0), 0, ref Hits, Filter);
	}
}
