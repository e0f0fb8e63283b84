/*
 * Bakes ECSExploderComponentData, setting its RotationCenter to the entity baked from the
 * RotationCenter object with dynamic transforms.
 */
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;



public class ECSExploder : MonoBehaviour
{
    public ECSExploderComponentData Data;
    public GameObject RotationCenter;

}
public class ECSExploderBaker : Baker<ECSExploder>
{
    public override void Bake(ECSExploder authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);
        
        var data = authoring.Data;
        data.RotationCenter = GetEntity(authoring.RotationCenter, TransformUsageFlags.Dynamic);
        AddComponent<ECSExploderComponentData>(entity, data);
        
    }


}
