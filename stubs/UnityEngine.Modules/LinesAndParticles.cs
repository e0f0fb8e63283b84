// Stand-in for UnityEngine (rendering and particle modules): LineRenderer, TrailRenderer, ParticleSystem with its modules.
using System;

namespace UnityEngine
{
    public sealed class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];
        [SerializeField] private Gradient m_ColorGradient = new Gradient();
        [SerializeField] private AnimationCurve m_WidthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Gradient colorGradient { get => m_ColorGradient; set => m_ColorGradient = value; }
        public AnimationCurve widthCurve { get => m_WidthCurve; set => m_WidthCurve = value; }
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;
        [SerializeField] private Gradient m_ColorGradient = new Gradient();
        [SerializeField] private AnimationCurve m_WidthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        /// <summary>How long a trail point lives, in seconds (gameplay reads it for lifetimes).</summary>
        public float time { get => m_Time; set => m_Time = value; }
        public Gradient colorGradient { get => m_ColorGradient; set => m_ColorGradient = value; }
        public AnimationCurve widthCurve { get => m_WidthCurve; set => m_WidthCurve = value; }
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// The body is empty because this stub keeps no trail points. In Unity, Clear removes every
        /// point the trail has already laid down.
        /// </summary>
        public void Clear() { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private ParticleSystemGradientMode m_Mode;
            [SerializeField] private Color m_Color;
            [SerializeField] private Gradient m_Gradient;
            public MinMaxGradient(Color color) : this() { m_Color = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_Gradient = gradient; }
            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_Color; set => m_Color = value; }
            public Gradient gradient { get => m_Gradient; set => m_Gradient = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode m_Mode;
            [SerializeField] private float m_ConstantMin, m_ConstantMax;
            public MinMaxCurve(float constant) : this() { m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }
            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        // Module structs hold their system, so `var m = ps.main; m.startSize = x;` writes through.
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public MinMaxGradient startColor { get => s.m_StartColor; set => s.m_StartColor = value; }
            public MinMaxCurve startLifetime { get => s.m_StartLifetime; set => s.m_StartLifetime = value; }
            public MinMaxCurve startSize { get => s.m_StartSize; set => s.m_StartSize = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public float radius { get => s.m_ShapeRadius; set => s.m_ShapeRadius = value; }
        }
        public struct CollisionModule
        {
            readonly ParticleSystem s;
            internal CollisionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.m_CollisionEnabled; set => s.m_CollisionEnabled = value; }
        }

        [SerializeField] private MinMaxGradient m_StartColor = Color.white;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f, m_StartSize = 1f;
        [SerializeField] private float m_ShapeRadius = 1f;
        [SerializeField] private bool m_CollisionEnabled;
        [NonSerialized] private bool m_Playing, m_Emitting;
        [NonSerialized] private int m_Emitted;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public CollisionModule collision => new CollisionModule(this);

        /// <summary>Play/Stop state only: nothing is simulated, and Play is never automatic (no play-on-awake).</summary>
        public bool isPlaying => m_Playing;
        /// <summary>
        /// Only Play and Stop change this flag and isPlaying here. In Unity, a non-looping system
        /// stops emitting by itself once its duration has run out, and isPlaying turns false once
        /// its last particle has died.
        /// </summary>
        public bool isEmitting => m_Emitting;
        /// <summary>Particles put out by <see cref="Emit"/> since the last Clear.</summary>
        public int particleCount => m_Emitted;

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { p.m_Playing = true; p.m_Emitting = true; });
        public void Stop() => Stop(true);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
            Each(withChildren, p => { p.m_Playing = false; p.m_Emitting = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_Emitted = 0; });
        public void Clear(bool withChildren = true) => Each(withChildren, p => p.m_Emitted = 0);
        /// <summary>
        /// The count only grows here and the particles never expire. In Unity, particleCount is the
        /// number of live particles: it falls as each particle reaches its lifetime, and it also
        /// counts particles the emission module puts out while the system plays.
        /// </summary>
        public void Emit(int count) => m_Emitted += Math.Max(0, count);

        void Each(bool withChildren, Action<ParticleSystem> act)
        {
            if (!withChildren) { act(this); return; }
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
        }
    }
}
