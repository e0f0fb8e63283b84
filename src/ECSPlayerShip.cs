/*
 * Authoring component whose baker copies the inspector-set ECSPlayerShip_ComponentData onto the
 * baked entity without requesting transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSPlayerShip : MonoBehaviour
{
	public ECSPlayerShip_ComponentData Data;
}

public class ECSPlayerShip_Baker : Baker<ECSPlayerShip>
{
	public override void Bake(ECSPlayerShip authoring)
	{
		Entity entity = GetEntity(TransformUsageFlags.None);
		ECSPlayerShip_ComponentData data = authoring.Data;
		AddComponent<ECSPlayerShip_ComponentData>(entity, data);
	}
}
