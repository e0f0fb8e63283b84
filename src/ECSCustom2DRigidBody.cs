/*
 * An authoring component and baker copy inspector-set rigid body data onto the baked entity
 * without adding any transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSCustomPhysicsRigidBody : MonoBehaviour
{
	public ECSCustomPhysicsRigidBodyComponentData Data;
}

public class ECSCustomPhysicsRigidBodyBaker : Baker<ECSCustomPhysicsRigidBody>
{
	public override void Bake(ECSCustomPhysicsRigidBody authoring)
	{
		Entity entity = GetEntity(TransformUsageFlags.None);
		AddComponent(entity, authoring.Data);
	}
}
