// Stand-in for Unity.Mathematics: Random (xorshift32 value type).
using System;
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics names them

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        const uint FallbackSeed = 0x6E624EB7u;
        public uint state;

        /// <summary>Seed 0 is invalid in Unity.Mathematics; it is mapped to a fixed non-zero seed.</summary>
        public Random(uint seed)
        {
            state = seed == 0 ? FallbackSeed : seed;
            NextState();
        }
        public void InitState(uint seed = 0x6E624EB7u) => this = new Random(seed);
        public static Random CreateFromIndex(uint index)
        {
            // The seed comes from a different hash than the one Unity.Mathematics uses, so the
            // same index yields other numbers than in Unity.
            uint h = index * 0x9E3779B9u + 0x7F4A7C15u;
            h ^= h >> 16; h *= 0x85EBCA6Bu; h ^= h >> 13;
            return new Random(h);
        }

        uint NextState()
        {
            if (state == 0) state = FallbackSeed; // default(Random)
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public bool NextBool() => (NextState() & 1) == 1;
        public uint NextUInt() => NextState() - 1u;
        public uint NextUInt(uint max) => (uint)((NextState() * (ulong)max) >> 32);
        public uint NextUInt(uint min, uint max) => NextUInt(max - min) + min;
        public int NextInt() => (int)NextState() ^ int.MinValue;
        public int NextInt(int max) => (int)((NextState() * (ulong)max) >> 32);
        /// <summary>In [min, max).</summary>
        public int NextInt(int min, int max) => (int)((NextState() * (ulong)(uint)(max - min)) >> 32) + min;
        /// <summary>In [0, 1).</summary>
        public float NextFloat() => (NextState() >> 9) * (1f / 8388608f);
        public float NextFloat(float max) => NextFloat() * max;
        /// <summary>In [min, max).</summary>
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;
        public float2 NextFloat2() => new float2(NextFloat(), NextFloat());
        public float2 NextFloat2(float2 min, float2 max) => NextFloat2() * (max - min) + min;
        public float3 NextFloat3() => new float3(NextFloat(), NextFloat(), NextFloat());
        public float3 NextFloat3(float3 max) => NextFloat3() * max;
        public float3 NextFloat3(float3 min, float3 max) => NextFloat3() * (max - min) + min;
        public float2 NextFloat2Direction()
        {
            float a = NextFloat() * 2f * MathF.PI;
            return new float2(MathF.Cos(a), MathF.Sin(a));
        }
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2f - 1f, a = NextFloat() * 2f * MathF.PI, r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
            return new float3(r * MathF.Cos(a), r * MathF.Sin(a), z);
        }
    }
}
