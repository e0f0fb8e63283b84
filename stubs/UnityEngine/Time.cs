// Stand-in for UnityEngine (Unity engine core): Time, simulated at 60 frames per second.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameStep = 1.0 / 60.0;
        internal static double _time, _unscaled, _fixedTime, _dt, _udt;
        internal static float _scale = 1f, _fixedDt = 0.02f;
        internal static int _frames;
        internal static bool _inFixed;  // inside FixedUpdate / the fixed-step hooks
        internal static long _fixedSteps;

        internal static void Reset()
        {
            _time = _unscaled = _fixedTime = _dt = _udt = 0; _scale = 1f; _fixedDt = 0.02f; _frames = 0; _inFixed = false; _fixedSteps = 0;
        }
        internal static void Advance()
        {
            _frames++;
            // Every frame lasts exactly 1/60 s of unscaled time in this stub, unlike Unity, where
            // deltaTime follows the measured frame time.
            _udt = FrameStep; _dt = FrameStep * _scale;
            _unscaled += _udt; _time += _dt;
        }
        /// <summary>Starts the next fixed step if scaled time has reached it.</summary>
        internal static bool NextFixedStep()
        {
            if (_fixedTime + _fixedDt > _time + 1e-9) return false;
            _fixedTime += _fixedDt; _fixedSteps++; _inFixed = true;
            return true;
        }

        public static float deltaTime => _inFixed ? _fixedDt : (float)_dt;
        public static float unscaledDeltaTime => (float)_udt;
        public static float time => (float)(_inFixed ? _fixedTime : _time);
        public static double timeAsDouble => _inFixed ? _fixedTime : _time;
        public static float unscaledTime => (float)_unscaled;
        public static double unscaledTimeAsDouble => _unscaled;
        public static float fixedDeltaTime { get => _fixedDt; set => _fixedDt = Math.Max(value, 0.0001f); }
        public static float fixedTime => (float)_fixedTime;
        public static float timeScale { get => _scale; set => _scale = value < 0f ? 0f : value; }
        public static int frameCount => _frames;
        /// <summary>
        /// This advances with the simulated frames, unlike Unity, where it follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaled;
        public static double realtimeSinceStartupAsDouble => _unscaled;
    }
}
