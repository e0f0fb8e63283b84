/*
 * An authoring component whose loot data the baker copies onto its entity, which requests no
 * transform components.
 */
using Unity.Entities;
using UnityEngine;

public class ECSLoot : MonoBehaviour {
   public ECSLootComponentData Data;
}

public class ECSLootBaker : Baker<ECSLoot> {
   public override void Bake(ECSLoot authoring) {
      Entity mainEntity = GetEntity(TransformUsageFlags.None);
      AddComponent(mainEntity, authoring.Data);
   }
}
