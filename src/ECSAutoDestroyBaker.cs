/*
 * Authoring component and baker that copy inspector-set auto-destroy data onto an entity baked
 * without transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSAutoDestroy: MonoBehaviour
{
	public ECSAutoDestroyComponentData Data;
}

public class ECSAutoDestroyBaker : Baker<ECSAutoDestroy>
{
	public override void Bake(ECSAutoDestroy authoring)
	{
		var entity = GetEntity(TransformUsageFlags.None);

		AddComponent(entity, authoring.Data);
	}
}
