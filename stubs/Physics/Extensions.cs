// Stand-in for Unity.Physics.Extensions (Unity Physics package): PhysicsComponentExtensions.ApplyExplosionForce.
using System;
using Unity.Mathematics;

namespace Unity.Physics.Extensions
{
    public static class PhysicsComponentExtensions
    {
        /// <summary>
        /// Explosion like Rigidbody.AddExplosionForce: the force falls off linearly with the distance from the explosion
        /// to the closest point of the body's collider (nothing beyond explosionRadius), points from the explosion
        /// (lowered by upwardsModifier along up) to that point, and is applied there over timeStep, so an off-centre
        /// hit also spins the body.
        /// </summary>
        public static unsafe void ApplyExplosionForce(ref this PhysicsVelocity bodyVelocity, PhysicsMass bodyMass, PhysicsCollider bodyCollider,
            float3 bodyPosition, quaternion bodyOrientation, float bodyScale, float explosionForce, float3 explosionPosition, float explosionRadius,
            float timeStep, float3 up, CollisionFilter explosionFilter, float upwardsModifier = 0f)
        {
            if (!bodyCollider.IsValid || !(explosionRadius > 0f)) return;
            Collider* c = bodyCollider.ColliderPtr;
            if (!CollisionFilter.IsCollisionEnabled(explosionFilter, c->Header.Filter)) return;
            quaternion rot = PMath.Valid(bodyOrientation);
            if (!WShape.Make(c, bodyPosition, rot, bodyScale, out WShape shape)) return;
            float d = Narrow.Distance(WShape.Segment(explosionPosition, explosionPosition, 0f), shape, out float3 n);
            if (d > explosionRadius) return;
            float3 point = d > 0f ? explosionPosition + n * d : shape.Centre;   // inside: act on the centre
            float3 dir = point - (explosionPosition - up * upwardsModifier);
            float len = PMath.Len(dir);
            dir = len > 1e-6f ? dir / len : up;
            float magnitude = explosionForce * (1f - MathF.Max(d, 0f) / explosionRadius);
            ApplyImpulse(ref bodyVelocity, bodyMass, bodyPosition, rot, dir * (magnitude * timeStep), point);
        }

        /// <summary>Linear and angular impulse at a world point.</summary>
        internal static void ApplyImpulse(ref PhysicsVelocity v, PhysicsMass mass, float3 bodyPosition, quaternion bodyOrientation, float3 impulse, float3 point)
        {
            v.Linear += impulse * mass.InverseMass;
            quaternion inertiaRot = PMath.Mul(bodyOrientation, PMath.Valid(mass.Transform.rot));
            float3 com = bodyPosition + PMath.Rotate(bodyOrientation, mass.Transform.pos);
            float3 angularImpulse = PMath.InvRotate(inertiaRot, PMath.Cross(point - com, impulse));
            v.Angular += angularImpulse * mass.InverseInertia;
        }
    }
}
