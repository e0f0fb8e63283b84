// Stand-in for UnityEngine (CoreModule): Random (xorshift128, seeded from the engine options).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        /// <summary>
        /// Unity seeds its generator differently on each run. This stub starts every run from the
        /// same fixed seed, and Seed later replaces it with the configured seed, so equal options
        /// give equal sequences.
        /// </summary>
        static Random() => InitState(12345);

        [StandIn.ModuleInit]
        static void Seed() => InitState(StandIn.Engine.Options.Seed);

        /// <summary>
        /// The seed is spread over the four words by splitmix, so a given seed yields a different
        /// sequence here than in Unity.
        /// </summary>
        public static void InitState(int seed)
        {
            // splitmix the seed into a non-zero xorshift128 state
            ulong z = (ulong)(uint)seed;
            s0 = Mix(ref z); s1 = Mix(ref z); s2 = Mix(ref z); s3 = Mix(ref z);
            if ((s0 | s1 | s2 | s3) == 0) s0 = 1;
        }
        static uint Mix(ref ulong z)
        {
            z += 0x9E3779B97F4A7C15UL;
            ulong x = z;
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return (uint)((x ^ (x >> 31)) >> 16);
        }
        internal static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// <summary>Uniform in [0, 1], both ends included.</summary>
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        /// <summary>Uniform in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Uniform in [minInclusive, maxExclusive); when max &lt; min, in (max, min]; min when equal.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (maxExclusive < minInclusive) return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), phi = value * 2f * MathF.PI, r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(phi), r * MathF.Sin(phi), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
        public static Vector2 insideUnitCircle
        {
            get { float phi = value * 2f * MathF.PI, r = MathF.Sqrt(value); return new Vector2(r * MathF.Cos(phi), r * MathF.Sin(phi)); }
        }
        public static Quaternion rotation
        {
            get
            {   // uniform random rotation (Shoemake)
                float u1 = value, u2 = value * 2f * MathF.PI, u3 = value * 2f * MathF.PI;
                float a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
                return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
            }
        }
    }
}
