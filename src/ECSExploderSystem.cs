/*
 * Each frame, shakes every enemy ship whose exploder has been triggered from side to side around
 * its stored shake position. Once the shake duration has passed, the ship is queued for
 * destruction. The per-entity pass runs on the main thread and only collects results. Afterwards,
 * singleton managers destroy each queued ship, apply area damage to other enemy ships and deal one
 * point of damage to the player, and then the temporary list is released.
 */
using System;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Scripting;

[BurstCompile]
[RequireMatchingQueriesForUpdate]
public partial class ECSExploderSystem : ECSInterpolationSystemBase
{
	[Preserve]
	protected override void OnCreate()
	{
		base.OnCreate();
	}

	[Preserve]
	protected override void OnUpdate()
	{
		EntityCommandBuffer ecb = new EntityCommandBuffer(Allocator.TempJob);
		float cursedSpeed = SingletonMonoBehaviour<SessionManager>.Instance.CursedSpeed;
		float3 playerPosition = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
		float elapsedTime = (float)base.CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;
		
		// Written from inside the lambda, which works because the query executes with Run on the
		// main thread. Several exploders reaching the player in one frame still cause a single
		// hit.
		bool playerTookDamage = false;

		NativeList<KillData> toDestroy = new NativeList<KillData>(Allocator.TempJob);

		Entities
			.ForEach((Entity entity, ref ECSExploderComponentData exploder, ref LocalTransform localTransform, in ECSEnemyShip_ComponentData enemyShip) =>
			{
				if (exploder.HasExploded)
				{
					var time = (elapsedTime - exploder.TimeStartedShaking) / exploder.ShakeDuration;
					time = math.clamp(time, 0, 1);
					time = GetValue(0, 1f, InterpolationTypeId.SineEaseIn, exploder.TimeStartedShaking, exploder.ShakeDuration, elapsedTime);

					float fromVal = 0.5f;
					float toVal = -0.5f;
					// When the time falls outside every segment, these defaults give an offset of
					// -0.5.
					float localTime = 1f;
					
					var numberOfShakes = 11;
					
					// With 11 segments, each covers 1/11 of the eased time. For example, time 0.3
					// falls in segment 3 (0.2727 to 0.3636), which is odd, so the ship moves from
					// -0.5 to 0.5 with localTime near 0.3.
					float segmentTime = 1.0f / numberOfShakes;
					float segmentStart = 0;
					
					for (int i = 0; i < numberOfShakes; i++)
					{
						if (time >= segmentStart && time < segmentStart + segmentTime)
						{
							localTime = time - segmentStart;
							
							localTime /= segmentTime;

							fromVal = -0.5f;
							toVal = 0.5f;

							if (i % 2 == 0)
							{
								fromVal = 0.5f;
								toVal = -0.5f;
							}
							
							// The first segment starts from 0 so the ship leaves its rest position
							// smoothly instead of jumping to +0.5.
							if (i == 0)
							{
								fromVal = 0f;
								toVal = 0.5f;
								break;
							}
							
							break;
						}
						
						segmentStart += segmentTime;
					}
					
					float val = math.lerp(fromVal, toVal, localTime);
					
					localTransform.Position = exploder.PositionAtShake + new float3(val, 0, 0);

					// The player is hit when within Radius plus a 0.6 buffer of the shake
					// position. For example, Radius 2 reaches the player up to 2.6 units away.
					if (elapsedTime - exploder.TimeStartedShaking >= exploder.ShakeDuration) // Explode
					{
						var distance = math.distance(exploder.PositionAtShake, playerPosition);
						var bufferRadius = 0.6f;
						if (distance <= exploder.Radius + bufferRadius)
						{
							playerTookDamage = true;
						}
						
						toDestroy.Add(new KillData() { Entity = entity, Position = exploder.PositionAtShake, Radius = exploder.Radius});
					}
				}
			}).Run();
		
		ecb.Playback(base.World.EntityManager);
		ecb.Dispose();
		
		for (int i = 0; i < toDestroy.Length; i++)
		{
			SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DestroyShip(toDestroy[i].Entity, new DamageInfo(toDestroy[i].DamageAmount, toDestroy[i].DropLoot, toDestroy[i].WeaponId));
			// Each explosion deals 1 damage to every enemy ship within its radius of the shake
			// position.
			SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(toDestroy[i].Position, toDestroy[i].Radius, 1, true, "Exploder");
		}

		if (playerTookDamage)
		{
			SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>()
				.TakeDamage(new DamageInfo(1, false, "Exploder"));
		}

		toDestroy.Dispose();
	}
	
	/// <summary>
	/// Carries what the post-pass needs for one exploded ship: the entity to destroy, plus the
	/// centre and radius of its area damage.
	/// </summary>
	private struct KillData
	{
		public Entity Entity;
		public float Radius;
		public float3 Position;
		[NonSerialized] public int DamageAmount;
		[NonSerialized] public bool DropLoot;
		[NonSerialized] public WeaponId WeaponId;
		[NonSerialized] public UnityEngine.Vector3 DamageFromPosition;
		[NonSerialized] public float DamageRadius;
	}
}
