// Stand-in for UnityEngine.Video: VideoClip (frame count and rate) and VideoPlayer, whose frame advances with
// unscaled time at the clip's frame rate. Nothing is decoded or drawn.
using System;
using System.Linq;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; }
        public double length => frameRate > 0 ? frameCount / frameRate : 0;
        internal VideoClip() { }
    }

    public sealed class VideoPlayer : Behaviour
    {
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private bool m_IsLooping;
        [SerializeField] private Renderer m_TargetMaterialRenderer;
        [NonSerialized] private bool m_Prepared, m_Preparing, m_Playing;
        [NonSerialized] private long m_Frame = -1;
        [NonSerialized] private double m_Time;

        public VideoClip clip { get => m_Clip; set { m_Clip = value; Stop(); } }
        public bool isLooping { get => m_IsLooping; set => m_IsLooping = value; }
        public Renderer targetMaterialRenderer { get => m_TargetMaterialRenderer; set => m_TargetMaterialRenderer = value; }
        public bool isPrepared => m_Prepared;
        public bool isPlaying => m_Playing;
        public bool isPaused => m_Prepared && !m_Playing;
        public ulong frameCount => m_Clip != null ? m_Clip.frameCount : 0;
        public float frameRate => m_Clip != null ? (float)m_Clip.frameRate : 0f;
        double Rate => m_Clip != null && m_Clip.frameRate > 0 ? m_Clip.frameRate : 30.0;

        /// <summary>Index of the frame shown; -1 before the first one.</summary>
        public long frame { get => m_Frame; set { m_Frame = value; m_Time = Math.Max(0, value) / Rate; } }
        public double time { get => m_Time; set { m_Time = Math.Max(0, value); m_Frame = m_Frame < 0 && value == 0 ? -1 : (long)(m_Time * Rate); } }

        /// <summary>Prepared at the start of the next frame (needs a clip with frames).</summary>
        public void Prepare() { if (!m_Prepared) m_Preparing = true; }
        public void Play()
        {
            if (m_Clip == null || m_Clip.frameCount == 0) return;
            m_Prepared = true; m_Preparing = false; m_Playing = true;
            if (m_Frame >= (long)frameCount - 1) frame = -1; // a finished video starts over
        }
        public void Pause() { if (m_Prepared) m_Playing = false; }
        public void Stop() { m_Playing = m_Prepared = m_Preparing = false; m_Frame = -1; m_Time = 0; }

        void Advance(float dt)
        {
            if (m_Preparing) { m_Preparing = false; m_Prepared = m_Clip != null && m_Clip.frameCount > 0; }
            if (!m_Playing || !isActiveAndEnabled) return;
            long last = (long)frameCount - 1;
            if (m_Frame < 0) { m_Frame = 0; m_Time = 0; }
            else
            {
                m_Time += dt;
                m_Frame = (long)(m_Time * Rate + 1e-6);
                if (m_Frame > last && m_IsLooping) { m_Time %= frameCount / Rate; m_Frame = (long)(m_Time * Rate + 1e-6); }
            }
            // The last frame is held; a non-looping player stops once it shows it.
            if (m_Frame >= last) { m_Frame = last; if (!m_IsLooping) m_Playing = false; }
        }

        [StandIn.ModuleInit]
        static void Init() => StandIn.Engine.FrameBegin += () =>
        {
            float dt = Time.unscaledDeltaTime;
            foreach (var v in StandIn.Engine.Live<VideoPlayer>().ToList()) v.Advance(dt);
        };
    }
}
