using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using Unity.Transforms;

/// <summary>
/// Mirrors this GameObject's transform into an entity every frame, so the entity follows the
/// script-driven model.
/// </summary>
public class ECSModelManagedByScript : MonoBehaviour
{
	//managed models are pure mono behaviours : ECS entities who drive the transform of a mono model. 
	//the soul of this entities relies on mono behaviours but some visuals (trajectils, explosions, etc)
	//doesn't need to interact with any other object but the tranform with we feed.
	//also, the modifies of possible at interaction of collision with bullets haven't any sense.
	//it's the perfect candidates to live outside ECS so this issue that script dependent objects
	//will perform at same speed that mono ones

	public Entity EntityRef;										// Entity object
	private EntityManager CachedEntityManager;                      // Cache our current EntityManager
	private LocalTransform LocalTransformData;                      // DATA

	/// <summary>
	/// Must be called before LateUpdate does anything. Until then EntityRef is null and the sync is
	/// skipped.
	/// </summary>
	public void Create(Entity prefab)
	{
		CachedEntityManager = World.DefaultGameObjectInjectionWorld.EntityManager;      // Grab EntityManager
		EntityRef = CachedEntityManager.Instantiate(prefab);                            // Create entity using the prefab (in Author field)

		LocalTransformData = CachedEntityManager.GetComponentData<LocalTransform>(EntityRef);
		LocalTransformData.Position = transform.position;
		LocalTransformData.Rotation = transform.rotation;
		// Scale uses only the x component, with no clamp, so a zero x scale is written as is.
		LocalTransformData.Scale = transform.localScale.x;

		CachedEntityManager.SetComponentData(EntityRef, LocalTransformData);
	}

	/// <summary>
	/// Runs in LateUpdate so the entity picks up the transform after all Update movement for the
	/// frame.
	/// </summary>
	void LateUpdate()
	{
		if (EntityRef != Entity.Null)														// Each frame
		{
			LocalTransformData.Position = transform.position;                              // Update DATA
			LocalTransformData.Rotation = transform.rotation;
			LocalTransformData.Scale = transform.localScale.x;
			CachedEntityManager.SetComponentData(EntityRef, LocalTransformData);            // Assign our DATA to our ENTITY

		}
	}

	private void OnDestroy()
	{
		// The world can already be disposed when the scene unloads, and DestroyEntity on it would
		// throw.
		if (World.DefaultGameObjectInjectionWorld != null && World.DefaultGameObjectInjectionWorld.IsCreated == true)	// Check whether our EntityManager exists
		{
			if (EntityRef != Entity.Null)
			{
				CachedEntityManager.DestroyEntity(EntityRef);
				EntityRef = Entity.Null;
			}
		}
	}
}
