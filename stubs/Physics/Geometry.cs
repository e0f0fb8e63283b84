// Stand-in for Unity.Physics (Unity Physics package): internal vector helpers, world-space shapes and the narrow phase.
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>Small self-contained vector/quaternion helpers used by the simulation.</summary>
    internal static class PMath
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 Cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Len(float3 a) => MathF.Sqrt(Dot(a, a));
        public static float3 Abs(float3 a) => new float3(MathF.Abs(a.x), MathF.Abs(a.y), MathF.Abs(a.z));
        public static float3 Min(float3 a, float3 b) => new float3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static float3 Max(float3 a, float3 b) => new float3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

        /// <summary>A zero quaternion (default) counts as identity.</summary>
        public static quaternion Valid(quaternion q) => q.value.x == 0 && q.value.y == 0 && q.value.z == 0 && q.value.w == 0 ? quaternion.identity : q;

        public static float3 Rotate(quaternion q, float3 v)
        {
            float3 u = new float3(q.value.x, q.value.y, q.value.z);
            float3 t = 2f * Cross(u, v);
            return v + q.value.w * t + Cross(u, t);
        }
        public static quaternion Conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        public static float3 InvRotate(quaternion q, float3 v) => Rotate(Conjugate(q), v);
        public static quaternion Mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }
        public static quaternion Normalize(quaternion q)
        {
            float4 v = q.value;
            float l = MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z + v.w * v.w);
            return l > 1e-12f ? new quaternion(v.x / l, v.y / l, v.z / l, v.w / l) : quaternion.identity;
        }
        /// <summary>Rotation by the vector w (axis * angle).</summary>
        public static quaternion FromRotationVector(float3 w)
        {
            float a = Len(w);
            if (a < 1e-9f) return quaternion.identity;
            float s = MathF.Sin(0.5f * a) / a;
            return new quaternion(w.x * s, w.y * s, w.z * s, MathF.Cos(0.5f * a));
        }
    }

    /// <summary>A collider placed in the world: a rounded segment (sphere, capsule) or an oriented box.</summary>
    internal struct WShape
    {
        public bool IsBox;
        public float3 P0, P1;      // segment ends; box: P0 is the centre
        public float R;            // segment radius
        public float3 AX, AY, AZ;  // box axes
        public float3 H;           // box half extents
        public float3 Min, Max;    // bounds

        public static unsafe bool Make(Collider* c, float3 pos, quaternion rot, float scale, out WShape s)
        {
            s = default;
            if (c == null || !(scale > 0f)) return false;
            switch (c->Header.Type)
            {
                case ColliderType.Sphere:
                {
                    var g = ((SphereCollider*)c)->m_Geometry;
                    s.P0 = s.P1 = pos + PMath.Rotate(rot, g.Center * scale);
                    s.R = g.Radius * scale;
                    break;
                }
                case ColliderType.Capsule:
                {
                    var g = ((CapsuleCollider*)c)->m_Geometry;
                    s.P0 = pos + PMath.Rotate(rot, g.Vertex0 * scale);
                    s.P1 = pos + PMath.Rotate(rot, g.Vertex1 * scale);
                    s.R = g.Radius * scale;
                    break;
                }
                // This stub reads every collider type other than sphere and capsule as a
                // BoxCollider, whereas Unity Physics gives convex, cylinder, mesh, compound and
                // other colliders their own geometry.
                default:
                {
                    var g = ((BoxCollider*)c)->m_Geometry;
                    MakeBox(pos + PMath.Rotate(rot, g.Center * scale), PMath.Mul(rot, PMath.Valid(g.Orientation)), PMath.Abs(g.Size) * (0.5f * scale), out s);
                    break;
                }
            }
            if (!s.IsBox)
            {
                s.Min = PMath.Min(s.P0, s.P1) - s.R;
                s.Max = PMath.Max(s.P0, s.P1) + s.R;
            }
            // A NaN or infinite pose (e.g. a NaN velocity) makes the body non-colliding instead of poisoning the grid.
            return s.R >= 0f && float.IsFinite(s.Min.x + s.Min.y + s.Min.z + s.Max.x + s.Max.y + s.Max.z);
        }

        public static bool MakeBox(float3 centre, quaternion orientation, float3 halfExtents, out WShape s)
        {
            s = default;
            s.IsBox = true;
            s.P0 = s.P1 = centre;
            s.AX = PMath.Rotate(orientation, new float3(1, 0, 0));
            s.AY = PMath.Rotate(orientation, new float3(0, 1, 0));
            s.AZ = PMath.Rotate(orientation, new float3(0, 0, 1));
            s.H = halfExtents;
            float3 e = PMath.Abs(s.AX) * halfExtents.x + PMath.Abs(s.AY) * halfExtents.y + PMath.Abs(s.AZ) * halfExtents.z;
            s.Min = centre - e;
            s.Max = centre + e;
            return true;
        }

        public static WShape Segment(float3 p0, float3 p1, float radius)
        {
            var s = new WShape { P0 = p0, P1 = p1, R = radius };
            s.Min = PMath.Min(p0, p1) - radius;
            s.Max = PMath.Max(p0, p1) + radius;
            return s;
        }

        public void Translate(float3 d) { P0 += d; P1 += d; Min += d; Max += d; }

        public bool Overlaps(in WShape o, float margin) =>
            Min.x <= o.Max.x + margin && o.Min.x <= Max.x + margin && Min.y <= o.Max.y + margin && o.Min.y <= Max.y + margin
            && Min.z <= o.Max.z + margin && o.Min.z <= Max.z + margin;

        public float3 Centre => IsBox ? P0 : (P0 + P1) * 0.5f;
    }

    /// <summary>Signed distance between two world shapes (negative = penetration depth) and the normal from a to b.</summary>
    internal static class Narrow
    {
        public static float Distance(in WShape a, in WShape b, out float3 n)
        {
            if (!a.IsBox && !b.IsBox)
            {
                SegSeg(a.P0, a.P1, b.P0, b.P1, out float3 c1, out float3 c2);
                return Finish(c2 - c1, b.Centre - a.Centre, a.R + b.R, out n);
            }
            if (a.IsBox && b.IsBox) return BoxBox(a, b, out n);
            if (a.IsBox) return BoxSeg(a, b, out n);
            float d = BoxSeg(b, a, out n);
            n = -n;
            return d;
        }

        static float Finish(float3 diff, float3 fallback, float radii, out float3 n)
        {
            float len = PMath.Len(diff);
            if (len > 1e-6f) { n = diff / len; return len - radii; }
            float fl = PMath.Len(fallback);
            n = fl > 1e-6f ? fallback / fl : new float3(1, 0, 0);
            return -radii;
        }

        public static float3 OnSegment(float3 a, float3 b, float3 p)
        {
            float3 d = b - a;
            float dd = PMath.Dot(d, d);
            return dd < 1e-12f ? a : a + d * PMath.Clamp01(PMath.Dot(p - a, d) / dd);
        }

        /// <summary>Closest points of segments p1-q1 and p2-q2.</summary>
        static void SegSeg(float3 p1, float3 q1, float3 p2, float3 q2, out float3 c1, out float3 c2)
        {
            float3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = PMath.Dot(d1, d1), e = PMath.Dot(d2, d2), f = PMath.Dot(d2, r);
            float s, t;
            const float eps = 1e-12f;
            if (a <= eps && e <= eps) { s = t = 0f; }
            else if (a <= eps) { s = 0f; t = PMath.Clamp01(f / e); }
            else
            {
                float c = PMath.Dot(d1, r);
                if (e <= eps) { t = 0f; s = PMath.Clamp01(-c / a); }
                else
                {
                    float b = PMath.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > eps ? PMath.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = PMath.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = PMath.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        static float3 OnBox(in WShape box, float3 p, out float3 local, out bool inside)
        {
            float3 d = p - box.P0;
            local = new float3(PMath.Dot(d, box.AX), PMath.Dot(d, box.AY), PMath.Dot(d, box.AZ));
            float3 c = PMath.Max(PMath.Min(local, box.H), -box.H);
            inside = c.x == local.x && c.y == local.y && c.z == local.z;
            return box.P0 + box.AX * c.x + box.AY * c.y + box.AZ * c.z;
        }

        /// <summary>Box against a rounded segment; normal from the box to the segment.</summary>
        static float BoxSeg(in WShape box, in WShape seg, out float3 n)
        {
            float3 s = OnSegment(seg.P0, seg.P1, box.P0);
            bool isPoint = PMath.Dot(seg.P1 - seg.P0, seg.P1 - seg.P0) < 1e-12f;
            for (int k = 0; k < 3 && !isPoint; k++) s = OnSegment(seg.P0, seg.P1, OnBox(box, s, out _, out _));
            float3 q = OnBox(box, s, out float3 l, out bool inside);
            if (!inside) return Finish(s - q, s - box.P0, seg.R, out n);
            // Inside: leave through the nearest face.
            float3 gap = box.H - PMath.Abs(l);
            int axis = gap.x <= gap.y && gap.x <= gap.z ? 0 : gap.y <= gap.z ? 1 : 2;
            float3 ax = axis == 0 ? box.AX : axis == 1 ? box.AY : box.AZ;
            n = l[axis] < 0f ? -ax : ax;
            return -gap[axis] - seg.R;
        }

        /// <summary>Separating-axis test; returns the largest separation (or the smallest penetration).</summary>
        static float BoxBox(in WShape a, in WShape b, out float3 n)
        {
            float3 t = b.P0 - a.P0;
            float best = float.NegativeInfinity;
            n = new float3(1, 0, 0);
            for (int i = 0; i < 15; i++)
            {
                float3 l;
                if (i < 3) l = Axis(a, i);
                else if (i < 6) l = Axis(b, i - 3);
                else
                {
                    l = PMath.Cross(Axis(a, (i - 6) / 3), Axis(b, (i - 6) % 3));
                    float len = PMath.Len(l);
                    if (len < 1e-5f) continue;
                    l /= len;
                }
                float ra = a.H.x * MathF.Abs(PMath.Dot(a.AX, l)) + a.H.y * MathF.Abs(PMath.Dot(a.AY, l)) + a.H.z * MathF.Abs(PMath.Dot(a.AZ, l));
                float rb = b.H.x * MathF.Abs(PMath.Dot(b.AX, l)) + b.H.y * MathF.Abs(PMath.Dot(b.AY, l)) + b.H.z * MathF.Abs(PMath.Dot(b.AZ, l));
                float tl = PMath.Dot(t, l);
                float sep = MathF.Abs(tl) - ra - rb;
                if (sep > best + (i < 6 ? 0f : 1e-4f)) { best = sep; n = tl < 0f ? -l : l; }
            }
            return best;
        }

        static float3 Axis(in WShape s, int i) => i == 0 ? s.AX : i == 1 ? s.AY : s.AZ;
    }
}
