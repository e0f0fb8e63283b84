/*
 * Moves enemy dasher ships each fixed step before physics. A ship chases the player at its own
 * randomized speed. Once the player is within ActivationRange and MainCooldown has elapsed, it
 * runs a multi-dash that cycles BeginShake, Dash and Idle until DashCounter reaches
 * NumberOfDashes, then goes back to chasing. All motion is written as PhysicsVelocity, so the
 * physics step that follows moves the ship.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Systems;
using Unity.Transforms;
using static Unity.Entities.SystemAPI;
using RaycastHit = Unity.Physics.RaycastHit;

[RequireMatchingQueriesForUpdate]
[UpdateInGroup(typeof(BeforePhysicsSystemGroup))]
[BurstCompile]
public partial class ECSDasherSystem : ECSInterpolationSystemBase
{
	/// <summary>
	/// Cached in OnCreate so OnUpdate can read the fixed timestep that advances every timer.
	/// </summary>
	private FixedStepSimulationSystemGroup FixedStepSimulation;

	[UnityEngine.Scripting.Preserve]
	protected override void OnCreate()
	{
		base.OnCreate();
		FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
	}

	[UnityEngine.Scripting.Preserve]
	protected override void OnUpdate()
	{
		var commandBuffer = new EntityCommandBuffer(Allocator.TempJob);
		// Scales chase and dash speed but not the shake wobble.
		var cursedSpeedMultiplier = SessionManager.Instance.CursedSpeed;
		var playerPosition = (float3)PlayerShip.Instance.transform.position;
		var timeDelta = FixedStepSimulation.Timestep;
		var elapsedTime = (float)CheckedStateRef.WorldUnmanaged.Time.ElapsedTime;
		var random = Helpers.CreateRandomECS();
		// Only entities that also carry ECSEnemyShip_ComponentData are processed, immediately on
		// the main thread.
		Entities
			.WithAll<ECSEnemyShip_ComponentData>()
			.ForEach((ref ECSDasher_ComponentData dasher, ref PhysicsVelocity velocity, ref LocalTransform localTransform,
				in ECSEnemyShip_ComponentData enemyShip, Entity entity) =>
			{
				// Each ship picks its chase speed once, on its first update, even before it is
				// Ready.
				if (!dasher.Initialized)
				{
					dasher.Initialized = true;
					dasher.MovementSpeed = random.NextFloat(dasher.MinMovementSpeed, dasher.MaxMovementSpeed);
				}

				// Ships that are not Ready keep their current velocity, and their timers stay
				// frozen.
				if (enemyShip.State != ECSEnemyShip_ComponentData.ShipStateId.Ready)
					return;

				var directionToPlayer = playerPosition - localTransform.Position;
				directionToPlayer = math.normalize(directionToPlayer);

				var isPlayerWithinRange = math.distance(playerPosition, localTransform.Position) <= dasher.ActivationRange;

				// Reset timer, if we're multi-dashing anyway.
				// This is to ensure that if we dash, we always dash for the same amount of time.
				if(dasher.IsMultiDashing)
					dasher.TimePassed = 0.0f;
				else
					dasher.TimePassed += timeDelta;

				// If enough time has passed, start multi dash
				if (isPlayerWithinRange && dasher.TimePassed >= dasher.MainCooldown && !dasher.IsMultiDashing)
				{
					// A new run restarts DashTimer and anchors the shake timing to the current
					// elapsed time.
					dasher.DashTimer = 0;
					dasher.IsMultiDashing = true;
					dasher.State = ECSDasher_ComponentData.DashState.BeginShake;
					dasher.DashCounter = 0; // We reset this to zero each multi-dash time

					dasher.TimeDashShakeStarted = elapsedTime;
					dasher.PositionAtStartShake = localTransform.Position;
				}

				// Normal Movement Behavior
				if (!dasher.IsMultiDashing)
				{
					// Chase goes straight at the player, e.g. MovementSpeed 4 with CursedSpeed 1.5
					// gives 6 units per second.
					velocity.Linear = directionToPlayer * dasher.MovementSpeed * cursedSpeedMultiplier;
					return;
				}

				// Deal with Multi Dashing
				switch (dasher.State)
				{
					case ECSDasher_ComponentData.DashState.BeginShake:
						// Shake Effect
						velocity.Linear = float3.zero;
						var shakeDeltaTime = (elapsedTime - dasher.TimeDashShakeStarted) / dasher.ShakeDuration;
						shakeDeltaTime = math.clamp(shakeDeltaTime, 0f, 1f);

						shakeDeltaTime = GetValue(0,1,InterpolationTypeId.SineEaseIn,
							dasher.TimeDashShakeStarted, dasher.ShakeDuration, elapsedTime);

						var shakeFrom = 15.5f;
						var shakeTo = -shakeFrom;
						// If progress matches no slice (for example when it equals 1), t stays 1
						// and x ends at shakeTo, which is -15.5.
						var normalizedTime = 1f;

						// Progress is cut into nine equal slices, and within a slice x sweeps
						// between +15.5 and -15.5, changing sign from slice to slice, so the ship
						// wobbles along x.
						var amountOfIntervals = 9;

						var intervalSize = 1.0f / amountOfIntervals;

						var indexValue = 0f;

						for (int i = 0; i < amountOfIntervals; i++)
						{
							// Example: progress 0.5 falls in slice 4 (0.444 to 0.556), so t is
							// 0.5, the sweep runs from 15.5 to -15.5, and x is 0.
							if (shakeDeltaTime >= indexValue && shakeDeltaTime < indexValue + intervalSize)
							{
								normalizedTime = shakeDeltaTime - indexValue;
								normalizedTime /= intervalSize;
								// Odd slices flip once, giving -15.5 to 15.5. Even slices flip
								// twice, leaving 15.5 to -15.5, and slice 0 instead ramps from 0.
								shakeFrom = -shakeFrom;
								shakeTo = -shakeFrom;
								if (i % 2 == 0)
								{
									shakeFrom = -shakeFrom;
									shakeTo = -shakeFrom;
								}

								if(i == 0)
								{
									shakeFrom = 0.0f;
									shakeTo = 15.5f;
								}

								break;
							}
							indexValue += intervalSize;
						}

						var x = math.lerp(shakeFrom, shakeTo, normalizedTime);
						velocity.Linear = new float3(x, 0.0f, 0.0f);

						dasher.DashTimer += timeDelta;
						if (dasher.DashTimer >= dasher.ShakeDuration)
						{
							dasher.DashTimer = 0.0f;
							dasher.State = ECSDasher_ComponentData.DashState.Dash;

							// Destination Determination, here...
							dasher.DashToPosition = playerPosition;
							// The direction is locked when the shake ends, so the dash keeps to it
							// even if the player moves.
							dasher.DirectionToDashPosition = directionToPlayer;

							// Reset Movement
							velocity.Linear = float3.zero;
						}
						break;
					// The dash moves at MovementSpeed times DashingSpeedMultiplie times
					// CursedSpeed, e.g. 4 x 3 x 1 = 12 units per second, until DashingDuration
					// passes.
					case ECSDasher_ComponentData.DashState.Dash:
							// Dash Movement
							velocity.Linear = dasher.DirectionToDashPosition * dasher.MovementSpeed * dasher.DashingSpeedMultiplie * cursedSpeedMultiplier;
							dasher.DashTimer += timeDelta;
							if (dasher.DashTimer >= dasher.DashingDuration)
							{
								dasher.DashTimer = 0.0f;

								// Change State
								dasher.State = ECSDasher_ComponentData.DashState.Idle;
							}
						break;
					case ECSDasher_ComponentData.DashState.Idle:
						
							dasher.DashTimer += timeDelta;
							if(dasher.DashTimer < dasher.BetweenDashesCooldown)
							{
								// For now, we will not move at all.
								velocity.Linear = float3.zero;
							}
							else // In between dash pause is over
							{
								// With NumberOfDashes 3, shake, dash and pause run three times,
								// and the third pause ends the run.
								dasher.DashCounter++;
								// We're step one step closer to looping over!
								if (dasher.DashCounter >= dasher.NumberOfDashes)
								{
									// We're done!
									dasher.IsMultiDashing = false;
									// On the next step TimePassed climbs again from zero, so
									// MainCooldown counts from the end of the run.
									dasher.State = ECSDasher_ComponentData.DashState.None;
								}
								else
								{
									// Here we want to perform another dash
									dasher.DashTimer = 0.0f;
									dasher.TimeDashShakeStarted = elapsedTime;
									dasher.PositionAtStartShake = localTransform.Position;
									dasher.State = ECSDasher_ComponentData.DashState.BeginShake;
								}
							}
						break;
				}
			}).Run();
		commandBuffer.Playback(World.EntityManager);
		commandBuffer.Dispose();
	}
}
