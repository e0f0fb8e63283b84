// Stand-in for UnityEngine.Rendering (volumes) and UnityEngine.Rendering.Universal (URP camera data, bloom,
// renderer data and features). Plain state: nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Serializable]
    public class VolumeParameter<T>
    {
        [SerializeField] protected T m_Value;
        [SerializeField] private bool m_OverrideState;
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; m_OverrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }

    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null; return false;
        }
        public bool Has<T>() where T : VolumeComponent => TryGet<T>(out _);
        /// <summary>Adds a component of type T (one per type).</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            // The overrides argument is ignored here. Unity's Add<T> passes it to the new
            // component's SetAllOverridesTo, so in Unity every parameter's overrideState starts
            // with that value, while here each one keeps its constructor's value, which the Bloom
            // fields leave false.
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            var c = ScriptableObject.CreateInstance<T>();
            c.name = typeof(T).Name;
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        [Range(0f, 1f)] public float weight = 1f;
        public VolumeProfile sharedProfile;
        [NonSerialized] private VolumeProfile m_Instance;

        /// <summary>This volume's own copy of its shared profile, made on first use (an empty one if none is set).</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_Instance != null) return m_Instance;
                var p = ScriptableObject.CreateInstance<VolumeProfile>();
                if (sharedProfile != null)
                {
                    p.name = sharedProfile.name + " (Instance)";
                    foreach (var c in sharedProfile.components) p.components.Add(Object.Instantiate(c));
                }
                return m_Instance = p;
            }
            set => m_Instance = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2, TemporalAntiAliasing = 3 }
    public enum AntialiasingQuality { Low = 0, Medium = 1, High = 2 }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public BoolParameter highQualityFiltering = new BoolParameter(false);
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] private AntialiasingMode m_Antialiasing = AntialiasingMode.None;
        [SerializeField] private AntialiasingQuality m_AntialiasingQuality = AntialiasingQuality.High;
        [SerializeField] private bool m_RenderPostProcessing;
        public AntialiasingMode antialiasing { get => m_Antialiasing; set => m_Antialiasing = value; }
        public AntialiasingQuality antialiasingQuality { get => m_AntialiasingQuality; set => m_AntialiasingQuality = value; }
        public bool renderPostProcessing { get => m_RenderPostProcessing; set => m_RenderPostProcessing = value; }
    }

    /// <summary>A pass added to the URP renderer (KawaseBlur derives from this).</summary>
    public abstract class ScriptableRendererFeature : ScriptableObject
    {
        [SerializeField] private bool m_Active = true;
        public bool isActive => m_Active;
        public void SetActive(bool active) => m_Active = active;
    }

    public abstract class ScriptableRendererData : ScriptableObject
    {
        [SerializeField] private List<ScriptableRendererFeature> m_RendererFeatures = new List<ScriptableRendererFeature>();
        public List<ScriptableRendererFeature> rendererFeatures => m_RendererFeatures;
    }

    public class UniversalRendererData : ScriptableRendererData { }
}
