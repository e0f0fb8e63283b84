// Stand-in for Unity.Mathematics: the static math class.
using System;
#pragma warning disable CS8981 // lower-case type names, as Unity.Mathematics names them

namespace Unity.Mathematics
{
    public static class math
    {
        public const float PI = MathF.PI;
        public const float EPSILON = 1.1920929e-7f;
        public const float INFINITY = float.PositiveInfinity;
        public const float FLT_MIN_NORMAL = 1.17549435e-38f;
        public const float TODEGREES = 57.29578f;
        public const float TORADIANS = 0.0174532924f;

        // scalar
        public static float abs(float x) => MathF.Abs(x);
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, while Unity.Mathematics returns
        /// int.MinValue unchanged.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        /// <summary>
        /// When b is NaN this returns NaN, while Unity.Mathematics returns a; max below differs in
        /// the same way, as do the clamp, saturate and vector forms built on them. For example,
        /// saturate(NaN) gives NaN here but 1 in Unity.Mathematics.
        /// </summary>
        public static float min(float a, float b) => a < b ? a : b;
        public static int min(int a, int b) => a < b ? a : b;
        public static float max(float a, float b) => a > b ? a : b;
        public static int max(int a, int b) => a > b ? a : b;
        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float saturate(float x) => clamp(x, 0f, 1f);
        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float smoothstep(float a, float b, float x) { float t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
        public static float step(float y, float x) => x >= y ? 1f : 0f;
        public static float sign(float x) => x > 0f ? 1f : x < 0f ? -1f : 0f;
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float rsqrt(float x) => 1f / MathF.Sqrt(x);
        public static float rcp(float x) => 1f / x;
        public static float pow(float x, float y) => MathF.Pow(x, y);
        public static float exp(float x) => MathF.Exp(x);
        public static float log(float x) => MathF.Log(x);
        public static float floor(float x) => MathF.Floor(x);
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float round(float x) => MathF.Round(x);
        public static float frac(float x) => x - MathF.Floor(x);
        public static float fmod(float x, float y) => x % y;
        public static float sin(float x) => MathF.Sin(x);
        public static float cos(float x) => MathF.Cos(x);
        public static float tan(float x) => MathF.Tan(x);
        public static float asin(float x) => MathF.Asin(x);
        public static float acos(float x) => MathF.Acos(x);
        public static float atan(float x) => MathF.Atan(x);
        public static float atan2(float y, float x) => MathF.Atan2(y, x);
        public static void sincos(float x, out float s, out float c) { s = MathF.Sin(x); c = MathF.Cos(x); }
        public static float radians(float x) => x * TORADIANS;
        public static float degrees(float x) => x * TODEGREES;
        public static bool isnan(float x) => float.IsNaN(x);
        public static float select(float a, float b, bool c) => c ? b : a;
        public static int select(int a, int b, bool c) => c ? b : a;

        // float2
        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float lengthsq(float2 v) => v.x * v.x + v.y * v.y;
        public static float length(float2 v) => MathF.Sqrt(v.x * v.x + v.y * v.y);
        public static float distance(float2 a, float2 b) => length(b - a);
        public static float distancesq(float2 a, float2 b) => lengthsq(b - a);
        public static float2 normalize(float2 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static float2 normalizesafe(float2 v, float2 defaultValue = default)
        { float l = dot(v, v); return l > FLT_MIN_NORMAL ? v * (1f / MathF.Sqrt(l)) : defaultValue; }
        public static float2 lerp(float2 a, float2 b, float t) => a + t * (b - a);
        public static float2 abs(float2 v) => new float2(MathF.Abs(v.x), MathF.Abs(v.y));
        public static float2 min(float2 a, float2 b) => new float2(min(a.x, b.x), min(a.y, b.y));
        public static float2 max(float2 a, float2 b) => new float2(max(a.x, b.x), max(a.y, b.y));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));

        // float3
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
        public static float length(float3 v) => MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
        public static float distance(float3 a, float3 b) => length(b - a);
        public static float distancesq(float3 a, float3 b) => lengthsq(b - a);
        /// <summary>Divides by the length (NaN for a zero vector, as in Unity.Mathematics).</summary>
        public static float3 normalize(float3 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static float3 normalizesafe(float3 v, float3 defaultValue = default)
        { float l = dot(v, v); return l > FLT_MIN_NORMAL ? v * (1f / MathF.Sqrt(l)) : defaultValue; }
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float3 t) => a + t * (b - a);
        public static float3 abs(float3 v) => new float3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static float3 saturate(float3 x) => clamp(x, 0f, 1f);
        public static float3 sin(float3 v) => new float3(MathF.Sin(v.x), MathF.Sin(v.y), MathF.Sin(v.z));
        public static float3 cos(float3 v) => new float3(MathF.Cos(v.x), MathF.Cos(v.y), MathF.Cos(v.z));
        public static float3 sqrt(float3 v) => new float3(MathF.Sqrt(v.x), MathF.Sqrt(v.y), MathF.Sqrt(v.z));
        public static float3 sign(float3 v) => new float3(sign(v.x), sign(v.y), sign(v.z));
        public static float3 floor(float3 v) => new float3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static float3 radians(float3 v) => v * TORADIANS;
        public static float3 degrees(float3 v) => v * TODEGREES;
        public static float3 rcp(float3 v) => new float3(1f / v.x, 1f / v.y, 1f / v.z);
        public static float3 reflect(float3 i, float3 n) => i - 2f * n * dot(i, n);
        public static float3 project(float3 a, float3 ontoB) => dot(a, ontoB) / dot(ontoB, ontoB) * ontoB;
        public static float3 select(float3 a, float3 b, bool c) => c ? b : a;
        public static float cmin(float3 v) => min(min(v.x, v.y), v.z);
        public static float cmax(float3 v) => max(max(v.x, v.y), v.z);
        public static float csum(float3 v) => v.x + v.y + v.z;
        public static bool any(bool3 v) => v.x || v.y || v.z;
        public static bool all(bool3 v) => v.x && v.y && v.z;
        public static float3 up() => new float3(0f, 1f, 0f);
        public static float3 down() => new float3(0f, -1f, 0f);
        public static float3 forward() => new float3(0f, 0f, 1f);
        public static float3 back() => new float3(0f, 0f, -1f);
        public static float3 right() => new float3(1f, 0f, 0f);
        public static float3 left() => new float3(-1f, 0f, 0f);

        // float4
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float lengthsq(float4 v) => dot(v, v);
        public static float length(float4 v) => MathF.Sqrt(dot(v, v));
        public static float4 normalize(float4 v) => v * (1f / MathF.Sqrt(dot(v, v)));
        public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
        public static float4 lerp(float4 a, float4 b, float4 t) => a + t * (b - a);

        // quaternion
        public static float dot(quaternion a, quaternion b) => dot(a.value, b.value);
        public static float length(quaternion q) => MathF.Sqrt(dot(q.value, q.value));
        public static quaternion normalize(quaternion q) => new quaternion(q.value * (1f / MathF.Sqrt(dot(q.value, q.value))));
        public static quaternion normalizesafe(quaternion q)
        { float l = dot(q.value, q.value); return l > FLT_MIN_NORMAL ? new quaternion(q.value * (1f / MathF.Sqrt(l))) : quaternion.identity; }
        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        public static quaternion inverse(quaternion q) { float4 c = conjugate(q).value; return new quaternion(c * (1f / dot(c, c))); }
        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
                p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
        public static float3 mul(quaternion q, float3 v)
        {
            float4 r = q.value;
            float3 t = 2f * cross(new float3(r.x, r.y, r.z), v);
            return v + r.w * t + cross(new float3(r.x, r.y, r.z), t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));
        public static float3 up(quaternion q) => mul(q, new float3(0f, 1f, 0f));
        public static float3 right(quaternion q) => mul(q, new float3(1f, 0f, 0f));
        /// <summary>Normalized lerp along the shorter arc.</summary>
        public static quaternion nlerp(quaternion a, quaternion b, float t)
        {
            float4 bv = dot(a, b) < 0f ? -b.value : b.value;
            return normalize(new quaternion(lerp(a.value, bv, t)));
        }
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float d = dot(a, b);
            float4 bv = b.value;
            if (d < 0f) { d = -d; bv = -bv; }
            if (d >= 0.9995f) return normalize(new quaternion(lerp(a.value, bv, t)));
            float th = MathF.Acos(d), s = MathF.Sin(th);
            return new quaternion(a.value * (MathF.Sin((1f - t) * th) / s) + bv * (MathF.Sin(t * th) / s));
        }
        /// <summary>Angle in radians between two unit quaternions.</summary>
        public static float angle(quaternion a, quaternion b) => 2f * MathF.Acos(min(MathF.Abs(dot(a, b)), 1f));

        // matrices and rigid transforms
        public static float3 mul(float3x3 m, float3 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z;
        public static float3x3 mul(float3x3 a, float3x3 b) => new float3x3(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2));
        public static float3x3 transpose(float3x3 m)
            => new float3x3(new float3(m.c0.x, m.c1.x, m.c2.x), new float3(m.c0.y, m.c1.y, m.c2.y), new float3(m.c0.z, m.c1.z, m.c2.z));
        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float3 transform(float4x4 m, float3 p) => (m.c0 * p.x + m.c1 * p.y + m.c2 * p.z + m.c3).xyz;
        public static float3 rotate(float4x4 m, float3 v) => (m.c0 * v.x + m.c1 * v.y + m.c2 * v.z).xyz;
        public static float4x4 transpose(float4x4 m) => new float4x4(
            new float4(m.c0.x, m.c1.x, m.c2.x, m.c3.x), new float4(m.c0.y, m.c1.y, m.c2.y, m.c3.y),
            new float4(m.c0.z, m.c1.z, m.c2.z, m.c3.z), new float4(m.c0.w, m.c1.w, m.c2.w, m.c3.w));
        /// <summary>General 4x4 inverse (Gauss-Jordan with partial pivoting).</summary>
        public static float4x4 inverse(float4x4 m)
        {
            Span<float> a = stackalloc float[32];
            for (int c = 0; c < 4; c++)
            {
                float4 col = c == 0 ? m.c0 : c == 1 ? m.c1 : c == 2 ? m.c2 : m.c3;
                for (int r = 0; r < 4; r++) { a[r * 8 + c] = col[r]; a[r * 8 + 4 + c] = r == c ? 1f : 0f; }
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (MathF.Abs(a[r * 8 + c]) > MathF.Abs(a[p * 8 + c])) p = r;
                if (p != c) for (int k = 0; k < 8; k++) (a[c * 8 + k], a[p * 8 + k]) = (a[p * 8 + k], a[c * 8 + k]);
                float inv = 1f / a[c * 8 + c];
                for (int k = 0; k < 8; k++) a[c * 8 + k] *= inv;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    float f = a[r * 8 + c];
                    if (f != 0f) for (int k = 0; k < 8; k++) a[r * 8 + k] -= f * a[c * 8 + k];
                }
            }
            return new float4x4(new float4(a[4], a[12], a[20], a[28]), new float4(a[5], a[13], a[21], a[29]),
                                new float4(a[6], a[14], a[22], a[30]), new float4(a[7], a[15], a[23], a[31]));
        }
        public static RigidTransform mul(RigidTransform a, RigidTransform b) => new RigidTransform(mul(a.rot, b.rot), mul(a.rot, b.pos) + a.pos);
        public static float3 transform(RigidTransform t, float3 p) => mul(t.rot, p) + t.pos;
        public static float3 rotate(RigidTransform t, float3 v) => mul(t.rot, v);
        public static RigidTransform inverse(RigidTransform t)
        {
            quaternion r = inverse(t.rot);
            return new RigidTransform(r, -mul(r, t.pos));
        }
    }
}
