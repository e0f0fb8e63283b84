// Stand-in for Unity.Transforms (Entities 1.0 transforms v2): LocalTransform, LocalToWorld, Parent, LocalToWorldSystem.
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    /// <summary>Pose relative to the Parent (or the world for roots); Scale is uniform.</summary>
    [Serializable]
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;

        public static readonly LocalTransform Identity = new LocalTransform { Rotation = quaternion.identity, Scale = 1f };
        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Rotation = quaternion.identity, Scale = 1f };
        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) => new LocalTransform { Position = position, Rotation = rotation, Scale = 1f };
        public static LocalTransform FromPositionRotationScale(float3 position, quaternion rotation, float scale) => new LocalTransform { Position = position, Rotation = rotation, Scale = scale };

        public float3 Forward() => math.mul(Rotation, new float3(0f, 0f, 1f));
        public float3 Right() => math.mul(Rotation, new float3(1f, 0f, 0f));
        public float3 Up() => math.mul(Rotation, new float3(0f, 1f, 0f));
        public float4x4 ToMatrix() => float4x4.TRS(Position, Rotation, new float3(Scale, Scale, Scale));
        public override string ToString() => $"LocalTransform(Position={Position}, Rotation={Rotation}, Scale={Scale})";
    }

    /// <summary>World matrix, written by LocalToWorldSystem (or by hand).</summary>
    [Serializable]
    public struct LocalToWorld : IComponentData
    {
        public float4x4 Value;
        public float3 Position => Value.c3.xyz;
        public quaternion Rotation => new quaternion(Value);
        public float3 Right => math.normalizesafe(Value.c0.xyz);
        public float3 Up => math.normalizesafe(Value.c1.xyz);
        public float3 Forward => math.normalizesafe(Value.c2.xyz);
    }

    /// <summary>Extra (non-uniform) scale applied after LocalTransform.</summary>
    [Serializable]
    public struct PostTransformMatrix : IComponentData
    {
        public float4x4 Value;
    }

    [Serializable]
    public struct Parent : IComponentData
    {
        public Entity Value;
    }

    [UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
    [UpdateAfter(typeof(FixedStepSimulationSystemGroup))]
    public class TransformSystemGroup : ComponentSystemGroup { }

    /// <summary>LocalToWorld = parent's LocalToWorld * TRS(LocalTransform) * PostTransformMatrix, parents first.</summary>
    [UpdateInGroup(typeof(TransformSystemGroup))]
    public class LocalToWorldSystem : SystemBase
    {
        /// <summary>
        /// This runs as a managed SystemBase that computes every transform on the main thread in
        /// one pass. Unity's LocalToWorldSystem is an ISystem struct that does this work in jobs.
        /// </summary>
        protected override void OnUpdate() => TransformMath.UpdateAll(World.Data);
    }

    internal static class TransformMath
    {
        static int[] s_Stamp = new int[256];
        static int s_Pass;
        static ComponentStore<LocalTransform> s_Lt;
        static ComponentStore<LocalToWorld> s_Ltw;
        static ComponentStore<PostTransformMatrix> s_Post;
        static ComponentStore<Parent> s_Parent;
        static EntityData s_Data;

        /// <summary>Recomputes the LocalToWorld of every live, non-prefab, enabled entity that has a LocalTransform.</summary>
        internal static void UpdateAll(EntityData d)
        {
            if (!Begin(d)) return;
            var prefab = d.StoreOrNull(TypeId<Prefab>.Value);
            var disabled = d.StoreOrNull(TypeId<Disabled>.Value);
            var owners = s_Lt.Owners;
            for (int i = 0, n = s_Lt.Count; i < n; i++)
            {
                int e = owners[i];
                if ((prefab != null && prefab.Has(e)) || (disabled != null && disabled.Has(e))) continue;
                Compute(e, 0);
            }
        }

        /// <summary>Recomputes the LocalToWorld of the given entities (prefabs included), parents first; used by baking.</summary>
        internal static void UpdateSome(EntityData d, System.Collections.Generic.IEnumerable<Entity> entities)
        {
            if (!Begin(d)) return;
            foreach (var e in entities) if (s_Lt.Has(e.Index)) Compute(e.Index, 0);
        }

        static bool Begin(EntityData d)
        {
            s_Data = d;
            s_Lt = d.StoreOrNull<LocalTransform>();
            s_Ltw = d.StoreOrNull<LocalToWorld>();
            s_Post = d.StoreOrNull<PostTransformMatrix>();
            s_Parent = d.StoreOrNull<Parent>();
            if (s_Lt == null || s_Ltw == null) return false;
            if (s_Stamp.Length < d.Next) s_Stamp = new int[Math.Max(d.Next, s_Stamp.Length * 2)];
            if (++s_Pass == int.MaxValue) { Array.Clear(s_Stamp); s_Pass = 1; }
            return true;
        }

        static void Compute(int e, int depth)
        {
            if (s_Stamp[e] == s_Pass || !s_Ltw.Has(e)) return;
            s_Stamp[e] = s_Pass;
            ref var t = ref s_Lt.Ref(e);
            var m = TRS(t.Position, t.Rotation, t.Scale);
            if (s_Post != null && s_Post.Has(e)) m = Mul(m, s_Post.Get(e).Value);
            // Once this call is 64 or more parent steps from the entity the walk began at, the
            // parent is ignored and the entity gets only its own local matrix. Unity's
            // LocalToWorldSystem follows a hierarchy to any depth.
            if (s_Parent != null && s_Parent.Has(e) && depth < 64)
            {
                var p = s_Parent.Get(e).Value;
                if (s_Data.Exists(p) && s_Ltw.Has(p.Index))
                {
                    if (s_Lt.Has(p.Index)) Compute(p.Index, depth + 1);
                    m = Mul(s_Ltw.Get(p.Index).Value, m);
                }
            }
            s_Ltw.Ref(e).Value = m;
        }

        static float4x4 TRS(float3 p, quaternion q, float s)
        {
            float x = q.value.x, y = q.value.y, z = q.value.z, w = q.value.w;
            float xx = x * x, yy = y * y, zz = z * z, xy = x * y, xz = x * z, yz = y * z, wx = w * x, wy = w * y, wz = w * z;
            return new float4x4(
                new float4((1f - 2f * (yy + zz)) * s, 2f * (xy + wz) * s, 2f * (xz - wy) * s, 0f),
                new float4(2f * (xy - wz) * s, (1f - 2f * (xx + zz)) * s, 2f * (yz + wx) * s, 0f),
                new float4(2f * (xz + wy) * s, 2f * (yz - wx) * s, (1f - 2f * (xx + yy)) * s, 0f),
                new float4(p.x, p.y, p.z, 1f));
        }

        internal static float4x4 Mul(in float4x4 a, in float4x4 b) => new float4x4(Mul(a, b.c0), Mul(a, b.c1), Mul(a, b.c2), Mul(a, b.c3));
        static float4 Mul(in float4x4 a, in float4 v) => new float4(
            a.c0.x * v.x + a.c1.x * v.y + a.c2.x * v.z + a.c3.x * v.w,
            a.c0.y * v.x + a.c1.y * v.y + a.c2.y * v.z + a.c3.y * v.w,
            a.c0.z * v.x + a.c1.z * v.y + a.c2.z * v.z + a.c3.z * v.w,
            a.c0.w * v.x + a.c1.w * v.y + a.c2.w * v.z + a.c3.w * v.w);
    }
}
