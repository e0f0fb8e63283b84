// Stand-in for UnityEngine (audio module): AudioClip, AudioSource, AudioLowPassFilter. Nothing is heard; a source
// "plays" for its clip's length divided by pitch, on unscaled time (audio runs in real time, not game time).
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f, m_Pitch = 1f;
        [SerializeField] private bool m_Loop, m_Mute, m_PlayOnAwake = true;
        [NonSerialized] private bool m_Playing, m_Paused, m_WasOn;
        [NonSerialized] private double m_End, m_Left, m_OneShotEnd; // unscaled times / remaining seconds

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }

        static double Now => Time.unscaledTimeAsDouble;
        double Seconds(AudioClip c) => c == null || m_Pitch == 0f ? 0 : c.length / Math.Abs(m_Pitch);

        /// <summary>True from Play until the clip (or a one-shot) has run its length / pitch; a looping clip until Stop.</summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                bool main = m_Playing && m_Clip != null && (m_Loop || Now < m_End);
                return main || Now < m_OneShotEnd;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return; // Unity refuses to play a disabled source
            m_Playing = m_Clip != null; m_Paused = false;
            m_End = Now + Seconds(m_Clip);
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!isActiveAndEnabled || clip == null) return;
            m_OneShotEnd = Math.Max(m_OneShotEnd, Now + Seconds(clip));
        }
        public void Stop() { m_Playing = false; m_Paused = false; m_OneShotEnd = 0; }
        public void Pause()
        {
            if (!m_Playing) return;
            m_Left = m_Loop ? Seconds(m_Clip) : Math.Max(0, m_End - Now); m_Playing = false; m_Paused = true;
        }
        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false; m_Playing = true; m_End = Now + m_Left;
        }

        // Unity starts a play-on-awake source when it becomes enabled and stops any source that is disabled.
        [StandIn.ModuleInit]
        static void Init() => StandIn.Engine.FrameBegin += () =>
        {
            foreach (var s in StandIn.Engine.LiveAll<AudioSource>().ToList())
            {
                bool on = s.isActiveAndEnabled && !s.gameObject._asset;
                if (on && !s.m_WasOn && s.m_PlayOnAwake && s.m_Clip != null) s.Play();
                if (!on && s.m_WasOn) s.Stop();
                s.m_WasOn = on;
            }
        };
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        [SerializeField] private float m_CutoffFrequency = 5000f;
        [SerializeField] private float m_LowpassResonanceQ = 1f;
        public float cutoffFrequency { get => m_CutoffFrequency; set => m_CutoffFrequency = Mathf.Clamp(value, 10f, 22000f); }
        public float lowpassResonanceQ { get => m_LowpassResonanceQ; set => m_LowpassResonanceQ = value; }
    }
}
