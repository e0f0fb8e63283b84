// Stand-in for Unity.Mathematics: float3x3, float4x4 (column vectors c0..c3).
using System;
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics names them

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3x3 : IEquatable<float3x3>
    {
        public float3 c0, c1, c2;
        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }
        public float3x3(quaternion q)
        {
            float4 v = q.value;
            float x = v.x, y = v.y, z = v.z, w = v.w;
            c0 = new float3(1f - 2f * (y * y + z * z), 2f * (x * y + w * z), 2f * (x * z - w * y));
            c1 = new float3(2f * (x * y - w * z), 1f - 2f * (x * x + z * z), 2f * (y * z + w * x));
            c2 = new float3(2f * (x * z + w * y), 2f * (y * z - w * x), 1f - 2f * (x * x + y * y));
        }
        public float3x3(float4x4 m) { c0 = m.c0.xyz; c1 = m.c1.xyz; c2 = m.c2.xyz; }
        public static readonly float3x3 identity = new float3x3(new float3(1, 0, 0), new float3(0, 1, 0), new float3(0, 0, 1));

        /// <summary>
        /// Unlike Unity.Mathematics, this stub has no ToString, so a float3x3 prints its type name
        /// rather than its elements. GetHashCode below uses HashCode.Combine, which is seeded per
        /// process, so hashes change between runs.
        /// </summary>
        public bool Equals(float3x3 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2);
        public override bool Equals(object o) => o is float3x3 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
    }

    [Serializable]
    public struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0, c1, c2, c3;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public float4x4(float3x3 rotation, float3 translation)
        {
            c0 = new float4(rotation.c0, 0f); c1 = new float4(rotation.c1, 0f); c2 = new float4(rotation.c2, 0f); c3 = new float4(translation, 1f);
        }
        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation) { }
        public float4x4(RigidTransform transform) : this(new float3x3(transform.rot), transform.pos) { }

        public static readonly float4x4 identity = new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        public static readonly float4x4 zero;

        public static float4x4 Scale(float s) => Scale(s, s, s);
        public static float4x4 Scale(float3 s) => Scale(s.x, s.y, s.z);
        public static float4x4 Scale(float x, float y, float z)
            => new float4x4(new float4(x, 0, 0, 0), new float4(0, y, 0, 0), new float4(0, 0, z, 0), new float4(0, 0, 0, 1));
        public static float4x4 Translate(float3 v) => new float4x4(float3x3.identity, v);
        /// <summary>Translation * Rotation * Scale.</summary>
        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale)
        {
            float3x3 r = new float3x3(rotation);
            return new float4x4(new float4(r.c0 * scale.x, 0f), new float4(r.c1 * scale.y, 0f), new float4(r.c2 * scale.z, 0f), new float4(translation, 1f));
        }

        public static implicit operator float4x4(UnityEngine.Matrix4x4 m)
            => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator UnityEngine.Matrix4x4(float4x4 m) => new UnityEngine.Matrix4x4(m.c0, m.c1, m.c2, m.c3);

        public bool Equals(float4x4 o) => c0.Equals(o.c0) && c1.Equals(o.c1) && c2.Equals(o.c2) && c3.Equals(o.c3);
        public override bool Equals(object o) => o is float4x4 m && Equals(m);
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        /// <summary>
        /// This prints the four columns through float4.ToString. Unity.Mathematics prints the
        /// sixteen elements row by row, so the text differs.
        /// </summary>
        public override string ToString() => $"float4x4({c0}, {c1}, {c2}, {c3})";
    }
}
