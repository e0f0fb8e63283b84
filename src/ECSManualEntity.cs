/*
 * Wraps one entity instantiated from a prefab in the default world so MonoBehaviour code can drive
 * it at runtime. It lets that code copy transforms and velocity in both directions, swap the
 * collider and its filter, and add dynamic body components. The constructor caches the
 * EntityManager that every other method uses and records whether the prefab carries the collision
 * or trigger request components. Bind routes physics events to managed code through a bridge on a
 * new child GameObject. Destroy removes the entity, disposes the collider blob this class built,
 * and destroys those child GameObjects. LocalTransformData is shared between the setters and
 * GetTransformFromEntity, so a setter keeps whatever fields it does not overwrite from the last
 * write or read.
 */
using System.Collections.Generic;
using Steamworks;
using Unity.Mathematics;
using UnityEngine;

using Unity.Entities;
using Unity.Collections;
using Unity.Transforms;
using Unity.Physics;
using Unity.Physics.Authoring;
using Unity.Physics.Extensions;
using Unity.Physics.GraphicsIntegration;
using Unity.Burst.Intrinsics;

public class ECSManualEntity
{
	public Entity EntityRef;                                           // Entity object

	public EntityManager CachedEntityManager { get; private set; }     // Cache our current EntityManager

	public bool AreCollisionsEnabled { get; private set; } = false;
	public bool AreTriggersEnabled { get; private set; } = false;

	/// <summary>
	/// Cached transform reused by the position setters; it is only refreshed from the entity in
	/// GetTransformFromEntity, so SetPositionRotation sends whatever Scale this field last held.
	/// </summary>
	LocalTransform LocalTransformData;

	private List<GameObject> Bindings = new List<GameObject>();        // A list of created GameObjects

	private BlobAssetReference<Unity.Physics.Collider> CreatedCollider; // Collider blob made by this class, disposed when replaced or destroyed

	/// <summary>
	/// Needs the default world to exist; the two flags are read only here, so components added to
	/// the entity later do not change them.
	/// </summary>
	public ECSManualEntity(Entity prefab)
	{
		CachedEntityManager = World.DefaultGameObjectInjectionWorld.EntityManager;   // Grab EntityManager
		EntityRef = CachedEntityManager.Instantiate(prefab);                         // Create entity using the prefab passed as parameter

		if (CachedEntityManager.HasComponent<ECSCollisionComponentData>(EntityRef))  //only when defined we will ask for collisions event
		{
			AreCollisionsEnabled = true;
		}

		if (CachedEntityManager.HasComponent<ECSTriggerComponentData>(EntityRef))    //only when defined we will ask for trigger event
		{
			AreTriggersEnabled = true;
		}
	}

	/// <summary>
	/// The child is tracked in Bindings so Destroy removes it along with the entity; the returned
	/// bridge is the same object stored on the entity as a managed component.
	/// </summary>
	public TriggerCollisionBridge Bind(GameObject root)                              //added to receive triggers
	{
		GameObject childGameObject = new GameObject();                              //creates another gameobject to receive collider events
		childGameObject.transform.SetParent(root.transform);                        //set the new child under our main one (the ship root)

		TriggerCollisionBridge newBinding = childGameObject.AddComponent<TriggerCollisionBridge>();   // Create new binding (a reference to monobehaviour to allow collision calls) within the gameObject
		CachedEntityManager.AddComponentObject(EntityRef, newBinding);                              // Add them

		CachedEntityManager.AddComponentData(EntityRef, new ECSFastOptimizedTriggerComponentData() { }); //asks for overlap events

		Bindings.Add(childGameObject);

		return newBinding;
	}

	/// <summary>
	/// An entity flagged with EntityIsMarkedToBeDestroyed counts as gone, so callers stop using it
	/// before the actual destruction happens.
	/// </summary>
	public bool EnemyShipExists(Entity entity)
	{
		if (CachedEntityManager.Exists(entity) == false)
			return false;

		if (CachedEntityManager.HasComponent<EntityIsMarkedToBeDestroyed>(entity))
			return false;

		return true;
	}

	/// <summary>
	/// Reads the entity's current transform so position and rotation are kept, and leaves
	/// LocalTransformData untouched; a scale of zero or less, e.g. -2, becomes 0.01.
	/// </summary>
	public void SetScale(float uniformScale)
	{
		LocalTransform transformData = CachedEntityManager.GetComponentData<LocalTransform>(EntityRef);
		transformData.Scale = uniformScale;

		if (transformData.Scale <= 0)
			transformData.Scale = 0.01f;

		CachedEntityManager.SetComponentData(EntityRef, transformData);
	}

	public void SetPositionRotation(float3 pos, quaternion rot)
	{
		LocalTransformData.Position = pos;
		LocalTransformData.Rotation = rot;
		CachedEntityManager.SetComponentData(EntityRef, LocalTransformData);
	}

	public void SetPositionRotationScale(float3 pos, quaternion rot, float scale)
	{
		LocalTransformData.Position = pos;
		LocalTransformData.Rotation = rot;
		LocalTransformData.Scale = scale;
		CachedEntityManager.SetComponentData(EntityRef, LocalTransformData);
	}

	/// <summary>
	/// The filter is written into the collider blob through its pointer and the component is
	/// written back with the same blob reference, so every entity sharing that blob gets the new
	/// filter.
	/// </summary>
	public unsafe void SetCollisionFilter(CollisionFilter filter)
	{
		PhysicsCollider physicsCollider = CachedEntityManager.GetComponentData<PhysicsCollider>(EntityRef);
		physicsCollider.ColliderPtr->SetCollisionFilter(filter);
		CachedEntityManager.SetComponentData(EntityRef, physicsCollider);
	}

	/// <summary>
	/// Needs a PhysicsCollider with a created blob on the entity, since the filter is read through
	/// the blob pointer.
	/// </summary>
	public unsafe CollisionFilter GetCollisionFilter()
	{
		PhysicsCollider physicsCollider = CachedEntityManager.GetComponentData<PhysicsCollider>(EntityRef);
		CollisionFilter filter = CollisionFilter.Default;
		filter = physicsCollider.ColliderPtr->GetCollisionFilter();
		return filter;
	}

	/// <summary>
	/// Only localScale.x is used because LocalTransform holds one uniform scale; e.g. a localScale
	/// of (2,3,4) gives Scale 2.
	/// </summary>
	public void SetTransformToEntity(Transform transform)
	{
		LocalTransformData.Position = transform.position;
		LocalTransformData.Rotation = transform.rotation;
		LocalTransformData.Scale = transform.localScale.x;

		if (LocalTransformData.Scale <= 0)
			LocalTransformData.Scale = 0.01f;                           //we need a tiny amount small enough to create the body. If our entity has not a minimum size, we can't create a collider
																		//this choice is intentional

		CachedEntityManager.SetComponentData(EntityRef, LocalTransformData);             //assign
	}

	public Vector3 GetVelocity()
	{
		PhysicsVelocity pv = CachedEntityManager.GetComponentData<PhysicsVelocity>(EntityRef);
		return (Vector3)pv.Linear;
	}

	/// <summary>
	/// Only the linear part is replaced; angular velocity keeps its current value.
	/// </summary>
	public void SetVelocity(Vector3 linear)
	{
		PhysicsVelocity pv = CachedEntityManager.GetComponentData<PhysicsVelocity>(EntityRef);
		pv.Linear = (float3)linear;
		CachedEntityManager.SetComponentData(EntityRef, pv);
	}

	/// <summary>
	/// Also refreshes the cached LocalTransformData from the entity, so later setters start from
	/// its real values; scale is not copied to the Transform.
	/// </summary>
	public void GetTransformFromEntity(Transform transform)
	{
		LocalTransformData = CachedEntityManager.GetComponentData<LocalTransform>(EntityRef);
		transform.position = LocalTransformData.Position;
		transform.rotation = LocalTransformData.Rotation;
	}

	/// <summary>
	/// Reads LocalToWorld, which includes any parent transforms, unlike GetTransformFromEntity,
	/// which reads the entity's own LocalTransform.
	/// </summary>
	public void GetWorldTransformFromEntity(Transform transform)
	{
		LocalToWorld worldTransformData = CachedEntityManager.GetComponentData<LocalToWorld>(EntityRef);
		transform.position = worldTransformData.Position;
		transform.rotation = worldTransformData.Rotation;
	}

	public bool HelperIsEntityEnemyShip(Entity entity)
	{
		if (entity == Entity.Null)
			return false;

		return CachedEntityManager.HasComponent<ECSEnemyShip_ComponentData>(entity);
	}

	public Vector3 HelperGetEntityPosition(Entity entity)
	{
		// Entity.Null returns the origin without querying; any other entity must exist and have a
		// LocalToWorld component.
		if (entity == Entity.Null)
			return float3.zero;

		LocalToWorld worldTransform = CachedEntityManager.GetComponentData<LocalToWorld>(entity);
		return worldTransform.Position;
	}

	/// <summary>
	/// The world check lets this run during shutdown after the default world is gone; the blob and
	/// GameObjects are released whatever the world state, and clearing EntityRef makes a repeat
	/// call skip DestroyEntity.
	/// </summary>
	public void Destroy()
	{
		if (World.DefaultGameObjectInjectionWorld != null && World.DefaultGameObjectInjectionWorld.IsCreated == true)
		{
			if (EntityRef != Entity.Null)
			{
				CachedEntityManager.DestroyEntity(EntityRef);
				EntityRef = Entity.Null;
			}
		}

		if (CreatedCollider.IsCreated)
			CreatedCollider.Dispose();

		for (int i = 0; i < Bindings.Count; i++)
		{
			Object.Destroy(Bindings[i]);
		}
	}

	/// <summary>
	/// Targets the passed entity, not necessarily EntityRef, and bases mass on the collider's mass
	/// properties scaled to the given mass.
	/// </summary>
	public void CreateCustomPhysics(Entity entity, float mass, float3 startAngularVelocity, float3 startLinearVelocity, float gravityFactor, float linearDamping, float angularDamping, ref PhysicsCollider colliderComponent)
	{
		PhysicsMass physicsMass = PhysicsMass.CreateDynamic(colliderComponent.MassProperties, mass);
		// The start angular velocity is rotated by the inverse of the mass distribution rotation
		// into the inertia frame that PhysicsVelocity.Angular is expressed in.
		float3 angularVelocityInMassSpace = math.mul(math.inverse(colliderComponent.MassProperties.MassDistribution.Transform.rot), startAngularVelocity);

		PhysicsVelocity velocity = new PhysicsVelocity { Linear = startLinearVelocity, Angular = angularVelocityInMassSpace };
		PhysicsDamping damping = new PhysicsDamping { Linear = linearDamping, Angular = angularDamping };

		// A factor of exactly 1 adds no component, since a body without PhysicsGravityFactor
		// already gets normal gravity.
		if (gravityFactor != 1.0f)
		{
			PhysicsGravityFactor gravityComponent = new PhysicsGravityFactor { Value = gravityFactor };
			CachedEntityManager.AddComponentData(entity, gravityComponent);
		}

		// Smoothing components are added with ApplySmoothing set to 0 and are seeded with the
		// start velocity; the interpolation buffer starts from default values.
		var smoothing = new PhysicsGraphicalSmoothing
		{
			ApplySmoothing = 0,
			CurrentVelocity = velocity
		};

		PhysicsGraphicalInterpolationBuffer buffer = new PhysicsGraphicalInterpolationBuffer
		{
			PreviousTransform = new RigidTransform(),
			PreviousVelocity = new PhysicsVelocity()
		};

		CachedEntityManager.AddComponentData(entity, smoothing);
		CachedEntityManager.AddComponentData(entity, buffer);

		CachedEntityManager.AddComponentData(entity, physicsMass);
		CachedEntityManager.AddComponentData(entity, velocity);
		CachedEntityManager.AddComponentData(entity, damping);
	}

	public void CreateSphereCollider(float3 center, float size, PhysicsMaterialTemplate materialTemplate)
	{
		SphereGeometry sphereGeometry = new SphereGeometry { Center = center, Radius = size };

		// Collision layers come from the template's BelongsTo and CollidesWith bit masks.
		CollisionFilter filter = new CollisionFilter();
		filter.BelongsTo = materialTemplate.BelongsTo.Value;
		filter.CollidesWith = materialTemplate.CollidesWith.Value;

		BlobAssetReference<Unity.Physics.Collider> sphereCollider = Unity.Physics.SphereCollider.Create(sphereGeometry, filter, CreateMaterialFromTemplate(materialTemplate));
		PhysicsCollider colliderComponent = new PhysicsCollider { Value = sphereCollider };
		CachedEntityManager.AddComponentData(EntityRef, colliderComponent);
		// The previous blob is disposed only after the new component has been written, so the
		// entity never refers to freed collider memory.
		if (CreatedCollider.IsCreated)
			CreatedCollider.Dispose();
		CreatedCollider = sphereCollider;
	}

	public void SetBoxCollider(float3 center, float3 size, float bevel, PhysicsMaterialTemplate materialTemplate)
	{
		BoxGeometry boxGeometry = new BoxGeometry() { Center = center, Size = size, Orientation = quaternion.identity, BevelRadius = bevel };

		CollisionFilter filter = new CollisionFilter();
		filter.BelongsTo = materialTemplate.BelongsTo.Value;
		filter.CollidesWith = materialTemplate.CollidesWith.Value;

		BlobAssetReference<Unity.Physics.Collider> boxCollider = Unity.Physics.BoxCollider.Create(boxGeometry, filter, CreateMaterialFromTemplate(materialTemplate));
		PhysicsCollider colliderComponent = new PhysicsCollider { Value = boxCollider };

		// Unlike the sphere version this uses SetComponentData, so the entity must already have a
		// PhysicsCollider.
		CachedEntityManager.SetComponentData(EntityRef, colliderComponent);
		if (CreatedCollider.IsCreated)
			CreatedCollider.Dispose();
		CreatedCollider = boxCollider;
	}

	public static Unity.Physics.Material CreateMaterialFromTemplate(PhysicsMaterialTemplate materialTemplate)
	{
		// Starting from Material.Default keeps the default value for every field the template does
		// not supply.
		Unity.Physics.Material material = Unity.Physics.Material.Default;
		material.CollisionResponse = materialTemplate.CollisionResponse;
		material.CustomTags = materialTemplate.CustomTags.Value;
		material.Friction = materialTemplate.Friction.Value;
		material.FrictionCombinePolicy = materialTemplate.Friction.CombineMode;
		material.Restitution = materialTemplate.Restitution.Value;
		material.RestitutionCombinePolicy = materialTemplate.Restitution.CombineMode;

		return material;
	}
}
