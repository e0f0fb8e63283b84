// Stand-in for Unity.Physics (Unity Physics package): the simulation behind BuildPhysicsWorld / StepPhysicsWorld / ExportPhysicsWorld and the queries.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>One simulated body, gathered from its entity each step.</summary>
    internal unsafe struct Body
    {
        public Entity Entity;
        public Collider* Col;
        public float3 Pos, Start; public quaternion Rot; public float Scale;   // Start: position before the push-out
        public float3 Lin, Ang;
        public RigidTransform MassXf; public float InvMass; public float3 InvInertia;
        public float LinDamp, AngDamp, GravityFactor;
        public byte Motion;          // 0 static (no PhysicsVelocity), 1 kinematic, 2 dynamic
        public bool Collides;        // has a valid shape (scale > 0)
        public bool Large;           // too big for the grid; tested against everything
        public int CellX, CellZ;     // first grid cell of the bounds
        public CollisionFilter Filter;
        public Material Material;
        public WShape Shape;
    }

    /// <summary>Per-world physics state: bodies, broad phase, events, queries.</summary>
    internal sealed unsafe partial class PhysicsEngine
    {
        const float ContactTolerance = 0.01f;   // touching within this counts as a contact (collision events)
        const int MaxGridCells = 64;             // bodies covering more cells go to the "large" list
        /// <summary>
        /// The count is fixed here and the SolverIterationCount of PhysicsStep is ignored, whereas
        /// Unity Physics takes the number of solver iterations from PhysicsStep.
        /// </summary>
        const int SolverIterations = 8;

        struct Contact { public int A, B; public float3 N; public float Depth, WA, WB, Restitution; }
        Contact[] contacts = new Contact[256];
        int ContactCount;

        static readonly Dictionary<int, PhysicsEngine> registry = new Dictionary<int, PhysicsEngine>();
        static int nextId;

        internal readonly int Id;
        internal readonly World World;
        internal Body[] Bodies = new Body[256];
        internal int Count;
        internal float3 Gravity;

        internal CollisionEvent[] CollisionEvents = new CollisionEvent[64];
        internal int CollisionEventCount;
        internal TriggerEvent[] TriggerEvents = new TriggerEvent[64];
        internal int TriggerEventCount;

        long[] keys = new long[1024];
        int[] large = new int[16];
        Body[] queryBodies = new Body[256];
        byte[] queryStamp = new byte[256];

        PhysicsEngine(World world)
        {
            World = world;
            Id = ++nextId;
        }

        internal static PhysicsEngine Create(World world)
        {
            var dead = new List<int>();
            foreach (var kv in registry) if (kv.Value.World == null || !kv.Value.World.IsCreated || kv.Value.World == world) dead.Add(kv.Key);
            foreach (int k in dead) registry.Remove(k);
            var e = new PhysicsEngine(world);
            registry[e.Id] = e;
            return e;
        }

        internal static PhysicsEngine Get(int id) => id != 0 && registry.TryGetValue(id, out var e) ? e : null;

        internal static PhysicsEngine Of(World world)
        {
            foreach (var e in registry.Values) if (e.World == world) return e;
            return null;
        }

        // ---------------------------------------------------------------- step

        internal void Step(float dt)
        {
            CollisionEventCount = TriggerEventCount = ContactCount = 0;
            for (int i = 0; i < Count; i++)
            {
                ref Body b = ref Bodies[i];
                if (b.Motion != 0) Integrate(ref b, dt);
                b.Start = b.Pos;
                b.Collides = WShape.Make(b.Col, b.Pos, b.Rot, b.Scale, out b.Shape);
                if (b.Collides)
                {
                    b.Filter = b.Col->Header.Filter;
                    b.Material = b.Col->Header.Material;
                }
            }
            BroadPhase();
            Solve();
        }

        void Integrate(ref Body b, float dt)
        {
            if (b.Motion == 2)
            {
                b.Lin += Gravity * (b.GravityFactor * dt);
                b.Lin *= PMath.Clamp01(1f - b.LinDamp * dt);
                b.Ang *= PMath.Clamp01(1f - b.AngDamp * dt);
            }
            if (b.Lin.x == 0 && b.Lin.y == 0 && b.Lin.z == 0 && b.Ang.x == 0 && b.Ang.y == 0 && b.Ang.z == 0) return;
            // Move the centre of mass linearly and turn the body about it.
            float3 com = b.MassXf.pos * b.Scale;
            float3 comWorld = b.Pos + PMath.Rotate(b.Rot, com) + b.Lin * dt;
            if (b.Ang.x != 0 || b.Ang.y != 0 || b.Ang.z != 0)
            {
                float3 w = PMath.Rotate(PMath.Mul(b.Rot, b.MassXf.rot), b.Ang);
                b.Rot = PMath.Normalize(PMath.Mul(PMath.FromRotationVector(w * dt), b.Rot));
            }
            b.Pos = comWorld - PMath.Rotate(b.Rot, com);
        }

        /// <summary>Uniform grid hash on the XZ plane: sorted (cell, body) keys, pairs tested in their first shared cell.</summary>
        void BroadPhase()
        {
            // Cell size from the average body size.
            float sum = 0f; int n = 0;
            for (int i = 0; i < Count; i++)
            {
                ref Body b = ref Bodies[i];
                if (!b.Collides) continue;
                sum += MathF.Min(MathF.Max(b.Shape.Max.x - b.Shape.Min.x, b.Shape.Max.z - b.Shape.Min.z), 16f);
                n++;
            }
            if (n < 2) return;
            float cell = System.Math.Clamp(sum / n * 1.5f, 0.25f, 64f), inv = 1f / cell;
            int keyCount = 0, largeCount = 0;
            for (int i = 0; i < Count; i++)
            {
                ref Body b = ref Bodies[i];
                if (!b.Collides) continue;
                int x0 = CellOf(b.Shape.Min.x - ContactTolerance, inv), x1 = CellOf(b.Shape.Max.x + ContactTolerance, inv);
                int z0 = CellOf(b.Shape.Min.z - ContactTolerance, inv), z1 = CellOf(b.Shape.Max.z + ContactTolerance, inv);
                b.CellX = x0; b.CellZ = z0;
                long cells = (long)(x1 - x0 + 1) * (z1 - z0 + 1);
                b.Large = cells > MaxGridCells;
                if (b.Large)
                {
                    if (largeCount == large.Length) Array.Resize(ref large, largeCount * 2);
                    large[largeCount++] = i;
                    continue;
                }
                if (keyCount + cells > keys.Length) Array.Resize(ref keys, System.Math.Max(keys.Length * 2, keyCount + (int)cells));
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        keys[keyCount++] = ((long)(x + (1 << 20)) << 42) | ((long)(z + (1 << 20)) << 21) | (long)i;
            }
            Array.Sort(keys, 0, keyCount);
            for (int s = 0; s < keyCount;)
            {
                long cellKey = keys[s] >> 21;
                int e = s + 1;
                while (e < keyCount && (keys[e] >> 21) == cellKey) e++;
                if (e - s > 1)
                {
                    int cx = (int)(cellKey >> 21) - (1 << 20), cz = (int)(cellKey & ((1 << 21) - 1)) - (1 << 20);
                    for (int p = s; p < e; p++)
                    {
                        int i = (int)(keys[p] & ((1 << 21) - 1));
                        for (int q = p + 1; q < e; q++)
                        {
                            int j = (int)(keys[q] & ((1 << 21) - 1));
                            // Each pair only in the first cell both bounds share.
                            if (System.Math.Max(Bodies[i].CellX, Bodies[j].CellX) == cx && System.Math.Max(Bodies[i].CellZ, Bodies[j].CellZ) == cz)
                                Pair(i, j);
                        }
                    }
                }
                s = e;
            }
            for (int l = 0; l < largeCount; l++)
            {
                int i = large[l];
                for (int j = 0; j < Count; j++)
                    if (j != i && Bodies[j].Collides && !(Bodies[j].Large && j < i)) Pair(System.Math.Min(i, j), System.Math.Max(i, j));
            }
        }

        static int CellOf(float v, float inv) => (int)System.Math.Clamp(MathF.Floor(v * inv), -(1 << 20) + 1, (1 << 20) - 1);

        void Pair(int i, int j)
        {
            ref Body a = ref Bodies[i];
            ref Body b = ref Bodies[j];
            if (a.Motion == 0 && b.Motion == 0) return;
            if (!a.Shape.Overlaps(b.Shape, ContactTolerance)) return;
            if (!CollisionFilter.IsCollisionEnabled(a.Filter, b.Filter)) return;
            var response = Material.CombineResponse(a.Material.CollisionResponse, b.Material.CollisionResponse);
            if (response == CollisionResponsePolicy.None) return;
            float d = Narrow.Distance(a.Shape, b.Shape, out float3 normal);
            if (response == CollisionResponsePolicy.RaiseTriggerEvents)
            {
                if (d <= 0f)
                {
                    if (TriggerEventCount == TriggerEvents.Length) Array.Resize(ref TriggerEvents, TriggerEventCount * 2);
                    TriggerEvents[TriggerEventCount++] = new TriggerEvent { EntityA = a.Entity, EntityB = b.Entity, BodyIndexA = i, BodyIndexB = j };
                }
                return;
            }
            if (d > ContactTolerance) return;
            if (response == CollisionResponsePolicy.CollideRaiseCollisionEvents)
            {
                if (CollisionEventCount == CollisionEvents.Length) Array.Resize(ref CollisionEvents, CollisionEventCount * 2);
                CollisionEvents[CollisionEventCount++] = new CollisionEvent { EntityA = a.Entity, EntityB = b.Entity, BodyIndexA = i, BodyIndexB = j, Normal = normal };
            }
            float wa = a.Motion == 2 ? a.InvMass : 0f, wb = b.Motion == 2 ? b.InvMass : 0f;
            if (wa + wb <= 0f) return;
            if (ContactCount == contacts.Length) Array.Resize(ref contacts, ContactCount * 2);
            contacts[ContactCount++] = new Contact
            {
                A = i, B = j, N = normal, Depth = -d, WA = wa, WB = wb,
                Restitution = Material.Combine(a.Material.Restitution, b.Material.Restitution, a.Material.RestitutionCombinePolicy, b.Material.RestitutionCombinePolicy),
            };
        }

        /// <summary>Push-out: a few Gauss-Seidel passes of positional correction (split by inverse mass) and removal of approaching velocity.</summary>
        void Solve()
        {
            // Scalar arithmetic: this loop is the hot spot of crowded steps, also in unoptimised builds.
            for (int it = 0; it < SolverIterations; it++)
                for (int k = 0; k < ContactCount; k++)
                {
                    ref Contact c = ref contacts[k];
                    ref Body a = ref Bodies[c.A];
                    ref Body b = ref Bodies[c.B];
                    float nx = c.N.x, ny = c.N.y, nz = c.N.z, w = c.WA + c.WB;
                    float depth = c.Depth - ((b.Pos.x - b.Start.x - a.Pos.x + a.Start.x) * nx + (b.Pos.y - b.Start.y - a.Pos.y + a.Start.y) * ny
                        + (b.Pos.z - b.Start.z - a.Pos.z + a.Start.z) * nz);
                    if (depth > 0f)
                    {
                        float fa = depth / w * c.WA, fb = depth / w * c.WB;
                        a.Pos.x -= nx * fa; a.Pos.y -= ny * fa; a.Pos.z -= nz * fa;
                        b.Pos.x += nx * fb; b.Pos.y += ny * fb; b.Pos.z += nz * fb;
                    }
                    // This stub corrects only position and linear velocity along the normal.
                    // Material friction is not used and no angular velocity results, while Unity
                    // Physics solves friction and also applies contact impulses to angular
                    // velocity.
                    float vn = (b.Lin.x - a.Lin.x) * nx + (b.Lin.y - a.Lin.y) * ny + (b.Lin.z - a.Lin.z) * nz;
                    if (vn < 0f)
                    {
                        float jn = -(1f + c.Restitution) * vn / w, ja = jn * c.WA, jb = jn * c.WB;
                        a.Lin.x -= nx * ja; a.Lin.y -= ny * ja; a.Lin.z -= nz * ja;
                        b.Lin.x += nx * jb; b.Lin.y += ny * jb; b.Lin.z += nz * jb;
                    }
                }
        }

        // ---------------------------------------------------------------- queries (read live entity data)

        bool Overlap(int n, in WShape shape, CollisionFilter filter, ref NativeList<ColliderCastHit> hits)
        {
            bool any = false;
            for (int k = 0; k < n; k++)
            {
                ref Body b = ref queryBodies[k];
                if (queryStamp[k] != 0 || !b.Shape.Overlaps(shape, 0f) || !CollisionFilter.IsCollisionEnabled(filter, b.Col->Header.Filter)) continue;
                if (Narrow.Distance(shape, b.Shape, out float3 normal) > 0f) continue;
                queryStamp[k] = 1;   // reported once per cast
                // Position here is the centre of the hit body's shape and the hit fraction is left
                // unset, whereas Unity Physics reports the contact point on the surface and the
                // fraction of the cast distance at which the hit occurred.
                hits.Add(new ColliderCastHit { Entity = b.Entity, RigidBodyIndex = k, Position = b.Shape.Centre, SurfaceNormal = -normal });
                any = true;
            }
            return any;
        }

        internal bool SphereCast(float3 origin, float radius, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> hits, CollisionFilter filter)
        {
            int n = GatherQueryBodies();
            float dl = PMath.Len(direction);
            float3 end = maxDistance > 0f && dl > 0f ? origin + direction * (maxDistance / dl) : origin;
            return Overlap(n, WShape.Segment(origin, end, radius), filter, ref hits);
        }

        /// <summary>Distance 0 is an overlap test; a longer cast samples the box along its path.</summary>
        internal bool BoxCast(float3 centre, quaternion orientation, float3 halfExtents, float3 direction, float maxDistance, ref NativeList<ColliderCastHit> hits, CollisionFilter filter)
        {
            int n = GatherQueryBodies();
            float dl = PMath.Len(direction), step = MathF.Max(0.05f, MathF.Min(halfExtents.x, MathF.Min(halfExtents.y, halfExtents.z)));
            int samples = maxDistance > 0f && dl > 0f ? (int)MathF.Min(64f, MathF.Ceiling(maxDistance / step)) : 0;
            bool any = false;
            for (int s = 0; s <= samples; s++)
            {
                float3 c = samples == 0 ? centre : centre + direction * (maxDistance * s / samples / dl);
                WShape.MakeBox(c, PMath.Valid(orientation), PMath.Abs(halfExtents), out var box);
                any |= Overlap(n, box, filter, ref hits);
            }
            return any;
        }

        int GatherQueryBodies()
        {
            int n = Gather(ref queryBodies);
            if (queryStamp.Length < queryBodies.Length) Array.Resize(ref queryStamp, queryBodies.Length);
            int m = 0;
            for (int k = 0; k < n; k++)
            {
                ref Body b = ref queryBodies[k];
                if (!WShape.Make(b.Col, b.Pos, b.Rot, b.Scale, out b.Shape)) continue;
                if (m != k) { queryBodies[m] = b; }
                queryStamp[m++] = 0;
            }
            return m;
        }
    }
}
