// Stand-in for Unity.Mathematics: quaternion, RigidTransform.
using System;
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics names them
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }
        /// <summary>From a rotation matrix (orthonormal columns).</summary>
        public quaternion(float3x3 m)
        {
            float3 u = m.c0, v = m.c1, w = m.c2;
            float tr = u.x + v.y + w.z;
            float4 q;
            if (tr > 0f)
            {
                float s = MathF.Sqrt(tr + 1f) * 2f;
                q = new float4((v.z - w.y) / s, (w.x - u.z) / s, (u.y - v.x) / s, 0.25f * s);
            }
            else if (u.x > v.y && u.x > w.z)
            {
                float s = MathF.Sqrt(1f + u.x - v.y - w.z) * 2f;
                q = new float4(0.25f * s, (v.x + u.y) / s, (w.x + u.z) / s, (v.z - w.y) / s);
            }
            else if (v.y > w.z)
            {
                float s = MathF.Sqrt(1f + v.y - u.x - w.z) * 2f;
                q = new float4((v.x + u.y) / s, 0.25f * s, (w.y + v.z) / s, (w.x - u.z) / s);
            }
            else
            {
                float s = MathF.Sqrt(1f + w.z - u.x - v.y) * 2f;
                q = new float4((w.x + u.z) / s, (w.y + v.z) / s, 0.25f * s, (u.y - v.x) / s);
            }
            value = q * (1f / MathF.Sqrt(math.dot(q, q)));
        }
        /// <summary>Rotation part of a transform matrix (scale removed from the columns).</summary>
        public quaternion(float4x4 m) : this(new float3x3(math.normalizesafe(m.c0.xyz), math.normalizesafe(m.c1.xyz), math.normalizesafe(m.c2.xyz))) { }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        /// <summary>Rotation of angle radians about a unit axis.</summary>
        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(0.5f * angle), c = MathF.Cos(0.5f * angle);
            return new quaternion(axis.x * s, axis.y * s, axis.z * s, c);
        }
        public static quaternion RotateX(float angle) => AxisAngle(new float3(1f, 0f, 0f), angle);
        public static quaternion RotateY(float angle) => AxisAngle(new float3(0f, 1f, 0f), angle);
        public static quaternion RotateZ(float angle) => AxisAngle(new float3(0f, 0f, 1f), angle);

        /// <summary>Rotation whose +Z is forward and +Y is as close to up as possible; identity when forward is zero or parallel to up.</summary>
        public static quaternion LookRotation(float3 forward, float3 up) => LookRotationSafe(forward, up);
        /// <summary>
        /// LookRotation above forwards here, so it gets these zero and parallel checks. In
        /// Unity.Mathematics, LookRotation has no checks and expects unit vectors, so it gives NaN
        /// where this returns identity.
        /// </summary>
        public static quaternion LookRotationSafe(float3 forward, float3 up)
        {
            float fl = math.lengthsq(forward);
            if (!(fl > 1e-20f)) return identity;
            float3 f = forward * (1f / MathF.Sqrt(fl));
            float3 t = math.cross(up, f);
            float tl = math.lengthsq(t);
            if (!(tl > 1e-12f) || float.IsInfinity(tl)) return identity;
            t *= 1f / MathF.Sqrt(tl);
            return new quaternion(new float3x3(t, math.cross(f, t), f));
        }

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        /// <summary>
        /// This uses float4's HashCode.Combine, which is seeded per process, so the hash changes
        /// between runs, unlike Unity.Mathematics.
        /// </summary>
        public override int GetHashCode() => value.GetHashCode();
        /// <summary>
        /// This formats with the invariant culture, while Unity.Mathematics uses the current
        /// culture, so under a culture with a decimal comma the text differs.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "quaternion({0}f, {1}f, {2}f, {3}f)", value.x, value.y, value.z, value.w);
    }

    [Serializable]
    public struct RigidTransform : IEquatable<RigidTransform>
    {
        public quaternion rot;
        public float3 pos;

        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
        public RigidTransform(float3x3 rotation, float3 translation) { rot = new quaternion(rotation); pos = translation; }
        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);

        public bool Equals(RigidTransform o) => rot.Equals(o.rot) && pos.Equals(o.pos);
        public override bool Equals(object o) => o is RigidTransform t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(rot, pos);
        public override string ToString() => $"RigidTransform({rot}, {pos})";
    }
}
