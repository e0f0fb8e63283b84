// Stand-in for Unity.Physics (Unity Physics package): reading bodies from and writing them back to the entity store.
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics
{
    internal sealed unsafe partial class PhysicsEngine
    {
        /// <summary>One entity holding PhysicsWorldSingleton and SimulationSingleton.</summary>
        internal void CreateSingletons()
        {
            var em = World.EntityManager;
            var e = em.CreateEntity();
            em.AddComponentData(e, new PhysicsWorldSingleton { EngineId = Id });
            em.AddComponentData(e, new SimulationSingleton { EngineId = Id });
        }

        internal void Build()
        {
            var steps = World.Data.StoreOrNull<PhysicsStep>();
            Gravity = steps != null && steps.Count > 0 ? steps.Dense[0].Gravity : float3.zero;
            Count = Gather(ref Bodies);
        }

        /// <summary>
        /// Bodies in the world: PhysicsCollider (valid) + LocalTransform + PhysicsWorldIndex 0, not Prefab or Disabled.
        /// Motion bodies have PhysicsVelocity; dynamic ones also PhysicsMass with InverseMass &gt; 0.
        /// </summary>
        int Gather(ref Body[] into)
        {
            var d = World.Data;
            var cols = d.StoreOrNull<PhysicsCollider>();
            var lts = d.StoreOrNull<LocalTransform>();
            var wis = d.StoreOrNull<PhysicsWorldIndex>();
            if (cols == null || lts == null || wis == null) return 0;
            var prefabs = d.StoreOrNull<Prefab>();
            var disabled = d.StoreOrNull<Disabled>();
            var vels = d.StoreOrNull<PhysicsVelocity>();
            var masses = d.StoreOrNull<PhysicsMass>();
            var damps = d.StoreOrNull<PhysicsDamping>();
            var gravs = d.StoreOrNull<PhysicsGravityFactor>();
            int n = 0;
            for (int k = 0; k < cols.Count; k++)
            {
                int e = cols.Owners[k];
                if (!lts.Has(e) || !wis.Has(e) || wis.Get(e).Value != 0 || (prefabs != null && prefabs.Has(e)) || (disabled != null && disabled.Has(e))) continue;
                var col = cols.Dense[k];
                if (!col.IsValid) continue;
                if (n == into.Length) Array.Resize(ref into, n * 2);
                ref Body b = ref into[n++];
                b = default;
                b.Entity = new Entity(e, d.Versions[e]);
                b.Col = col.ColliderPtr;
                ref LocalTransform lt = ref lts.Ref(e);
                b.Pos = lt.Position;
                b.Rot = PMath.Valid(lt.Rotation);
                b.Scale = lt.Scale;
                b.MassXf = RigidTransform.identity;
                if (vels == null || !vels.Has(e)) continue;
                ref PhysicsVelocity v = ref vels.Ref(e);
                b.Lin = v.Linear;
                b.Ang = v.Angular;
                b.Motion = 1;
                if (masses != null && masses.Has(e))
                {
                    ref PhysicsMass m = ref masses.Ref(e);
                    b.MassXf = new RigidTransform(PMath.Valid(m.Transform.rot), m.Transform.pos);
                    b.InvMass = m.InverseMass;
                    b.InvInertia = m.InverseInertia;
                    if (m.InverseMass > 0f) b.Motion = 2;
                }
                if (damps != null && damps.Has(e)) { b.LinDamp = damps.Get(e).Linear; b.AngDamp = damps.Get(e).Angular; }
                b.GravityFactor = gravs != null && gravs.Has(e) ? gravs.Get(e).Value : 1f;
            }
            return n;
        }

        /// <summary>Writes pose and velocity of every motion body back (bodies destroyed meanwhile are skipped).</summary>
        internal void Export()
        {
            var d = World.Data;
            var lts = d.StoreOrNull<LocalTransform>();
            var vels = d.StoreOrNull<PhysicsVelocity>();
            if (lts == null || vels == null) return;
            for (int i = 0; i < Count; i++)
            {
                ref Body b = ref Bodies[i];
                if (b.Motion == 0 || !d.Exists(b.Entity)) continue;
                int e = b.Entity.Index;
                if (lts.Has(e))
                {
                    ref LocalTransform lt = ref lts.Ref(e);
                    lt.Position = b.Pos;
                    lt.Rotation = b.Rot;
                }
                if (vels.Has(e)) vels.Ref(e) = new PhysicsVelocity { Linear = b.Lin, Angular = b.Ang };
            }
        }
    }
}
