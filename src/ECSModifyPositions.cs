/*
 * Authoring component whose baker copies the inspector-set ECSModifyPositionsComponentData onto
 * the baked entity, asking for no transform components.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

public class ECSModifyPositions : MonoBehaviour
{
    public ECSModifyPositionsComponentData Data;
}

public class ECSModifyPositionsBaker : Baker<ECSModifyPositions>
{
    public override void Bake(ECSModifyPositions authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.None);
        AddComponent<ECSModifyPositionsComponentData>(entity, authoring.Data);
    }
}
