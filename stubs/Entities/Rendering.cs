// Stand-in for Unity.Rendering (Entities Graphics 1.0: URP material property overrides) and Unity.Scenes (SubScene).
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Rendering
{
    /// <summary>Per-entity _BaseColor override (linear colour).</summary>
    [Serializable]
    public struct URPMaterialPropertyBaseColor : IComponentData { public float4 Value; }

    /// <summary>Per-entity _EmissionColor override (linear colour).</summary>
    [Serializable]
    public struct URPMaterialPropertyEmissionColor : IComponentData { public float4 Value; }

    /// <summary>Built-in baker: every mesh entity gets both colour overrides, from its shared material (white/black without one).</summary>
    internal sealed class MeshRendererColorBaker : Baker<UnityEngine.MeshRenderer>
    {
        public override void Bake(UnityEngine.MeshRenderer authoring)
        {
            var entity = GetEntity(TransformUsageFlags.Renderable);
            var mat = authoring.sharedMaterial;
            var baseColor = mat != null ? mat.color.linear : UnityEngine.Color.white;
            var emission = mat != null ? mat.GetColor("_EmissionColor").linear : UnityEngine.Color.black;
            AddComponent(entity, new URPMaterialPropertyBaseColor { Value = new float4(baseColor.r, baseColor.g, baseColor.b, baseColor.a) });
            AddComponent(entity, new URPMaterialPropertyEmissionColor { Value = new float4(emission.r, emission.g, emission.b, emission.a) });
        }
    }
}

namespace Unity.Scenes
{
    /// <summary>
    /// Marks the root of baked content. The host builds the authoring objects as children of an inactive SubScene
    /// GameObject and calls StandIn.Baking.BakeSubScene(root); the children are then destroyed.
    /// </summary>
    public class SubScene : UnityEngine.MonoBehaviour { }
}
