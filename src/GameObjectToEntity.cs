/*
 * Bakes two authoring MonoBehaviours into entity data. ECSGenerator becomes its component data
 * plus a buffer of entities converted from its Pool objects, and ECSGridColorEffect copies four
 * fields from a GridColorEffect into a component.
 */
using NaughtyAttributes;
using Unity.Entities;
using UnityEngine;

public class ECSGenerator : MonoBehaviour
{
  public ECSGeneratorComponentData Data;
  public GameObject[] Pool;
}
public class ECSGeneratorBaker : Baker<ECSGenerator>
{
  public override void Bake(ECSGenerator authoring)
  {
    // No transform usage: the generator entity only holds data and the pool buffer.
    var parent = GetEntity(TransformUsageFlags.None);
    var data = authoring.Data;
    AddComponent(parent,data);
    AddBuffer<ECSGeneratorPoolBuffer>(parent);
    for (var i = 0; i < authoring.Pool.Length; i++)
    {
      // Each pool object is baked as a dynamic entity, in array order; duplicate objects produce
      // repeated buffer entries.
      var entity = GetEntity(authoring.Pool[i],TransformUsageFlags.Dynamic);
      AppendToBuffer(parent,new ECSGeneratorPoolBuffer() { EntityRef = entity });
    }
  }
}

public class ECSGridColorEffect : MonoBehaviour
{
	public GridColorEffect Data;
}

public class ECSGridColorEffectBaker : Baker<ECSGridColorEffect>
{
	public override void Bake(ECSGridColorEffect authoring)
	{
		var parent = GetEntity(TransformUsageFlags.None);
		var data = new ECSGridColorEffectComponentData()
		{
			MinRadius = authoring.Data.MinRadius,
			Radius = authoring.Data.Radius,
			Color = authoring.Data.Color,
			Intensity = authoring.Data.Intensity,
		};
		AddComponent(parent,data);
	}
}
