/*
 * Authoring component and baker that copy scale animation settings from the inspector onto an
 * entity unchanged. Reset gives the minimum scale, maximum scale and speed a default of one on
 * every axis.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public class ECSTransformScale : MonoBehaviour
{

    public ECSTransformScaleComponentData Data;

    void Reset()
    {
        Data.MinScale = new Vector3(1, 1, 1);
        Data.MaxScale = new Vector3(1, 1, 1);
        Data.Speed = new Vector3(1, 1, 1);
    }

}


public class ECSTransformScaleBaker : Baker<ECSTransformScale>
{
    public override void Bake(ECSTransformScale authoring)
    {
        var entity = GetEntity(TransformUsageFlags.None);


        AddComponent(entity, authoring.Data);


    }
}
