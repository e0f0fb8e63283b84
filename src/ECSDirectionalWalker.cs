/*
 * Authoring component whose inspector-set ECSDirectionalWalker_ComponentData the baker copies
 * unchanged onto an entity that requests no transform components.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Random = System.Random;

public class ECSDirectionalWalker : MonoBehaviour
{
	public ECSDirectionalWalker_ComponentData Data;

}

public class ECSDirectionalWalker_Baker : Baker<ECSDirectionalWalker>
{
	public override void Bake(ECSDirectionalWalker authoring)
	{
		var entity = GetEntity(TransformUsageFlags.None);

		ECSDirectionalWalker_ComponentData data = authoring.Data;
		
		AddComponent(entity, data);
	}
}
