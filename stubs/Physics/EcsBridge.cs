// Stand-in for Unity.Physics (Unity Physics package): reading bodies from and writing them back to the entity store.
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics
{
    internal sealed unsafe partial class PhysicsEngine
    {
        /// <summary>The queries, and one entity holding PhysicsWorldSingleton and SimulationSingleton.</summary>
        internal void CreateSingletons()
        {
            var em = World.EntityManager;
            m_StepQuery = em.CreateEntityQuery(typeof(PhysicsStep));
            m_BodyQuery = em.CreateEntityQuery(typeof(PhysicsCollider), typeof(LocalTransform), typeof(PhysicsWorldIndex));
            var e = em.CreateEntity();
            em.AddComponentData(e, new PhysicsWorldSingleton { EngineId = Id });
            em.AddComponentData(e, new SimulationSingleton { EngineId = Id });
        }

        EntityQuery m_BodyQuery, m_StepQuery;
        readonly List<Entity> m_Entities = new List<Entity>();

        internal void Build()
        {
            var em = World.EntityManager;
            m_Entities.Clear();
            em.Collect(m_StepQuery, m_Entities);
            // With no PhysicsStep entity, gravity is zero in this stub, unlike Unity Physics,
            // which then steps with PhysicsStep.Default and its downward gravity.
            Gravity = m_Entities.Count > 0 ? em.GetRef<PhysicsStep>(m_Entities[0]).Gravity : float3.zero;
            Count = Gather(ref Bodies);
        }

        /// <summary>
        /// Bodies in the world: PhysicsCollider (valid) + LocalTransform + PhysicsWorldIndex 0, not Prefab or Disabled.
        /// Motion bodies have PhysicsVelocity; dynamic ones also PhysicsMass with InverseMass &gt; 0.
        /// </summary>
        int Gather(ref Body[] into)
        {
            var em = World.EntityManager;
            m_Entities.Clear();
            em.Collect(m_BodyQuery, m_Entities);
            int n = 0;
            foreach (var e in m_Entities)
            {
                var col = em.GetRef<PhysicsCollider>(e);
                if (!col.IsValid || em.GetRef<PhysicsWorldIndex>(e).Value != 0) continue;
                if (n == into.Length) Array.Resize(ref into, n * 2);
                ref Body b = ref into[n++];
                b = default;
                b.Entity = e;
                b.Col = col.ColliderPtr;
                ref LocalTransform lt = ref em.GetRef<LocalTransform>(e);
                b.Pos = lt.Position;
                b.Rot = PMath.Valid(lt.Rotation);
                b.Scale = lt.Scale;
                b.MassXf = RigidTransform.identity;
                if (!em.HasComponent<PhysicsVelocity>(e)) continue;
                ref PhysicsVelocity v = ref em.GetRef<PhysicsVelocity>(e);
                b.Lin = v.Linear;
                b.Ang = v.Angular;
                b.Motion = 1;
                if (em.HasComponent<PhysicsMass>(e))
                {
                    ref PhysicsMass m = ref em.GetRef<PhysicsMass>(e);
                    b.MassXf = new RigidTransform(PMath.Valid(m.Transform.rot), m.Transform.pos);
                    b.InvMass = m.InverseMass;
                    b.InvInertia = m.InverseInertia;
                    if (m.InverseMass > 0f) b.Motion = 2;
                }
                if (em.HasComponent<PhysicsDamping>(e)) { var d = em.GetRef<PhysicsDamping>(e); b.LinDamp = d.Linear; b.AngDamp = d.Angular; }
                b.GravityFactor = em.HasComponent<PhysicsGravityFactor>(e) ? em.GetRef<PhysicsGravityFactor>(e).Value : 1f;
            }
            return n;
        }

        /// <summary>Writes pose and velocity of every motion body back (bodies destroyed meanwhile are skipped).</summary>
        internal void Export()
        {
            var em = World.EntityManager;
            for (int i = 0; i < Count; i++)
            {
                ref Body b = ref Bodies[i];
                if (b.Motion == 0) continue;
                if (em.HasComponent<LocalTransform>(b.Entity))
                {
                    ref LocalTransform lt = ref em.GetRef<LocalTransform>(b.Entity);
                    lt.Position = b.Pos;
                    lt.Rotation = b.Rot;
                }
                if (em.HasComponent<PhysicsVelocity>(b.Entity)) em.GetRef<PhysicsVelocity>(b.Entity) = new PhysicsVelocity { Linear = b.Lin, Angular = b.Ang };
            }
        }
    }
}
