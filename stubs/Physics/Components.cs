// Stand-in for Unity.Physics (Unity Physics package): body components, filters and materials.
using System;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>Velocity of a motion body. Angular is in the body's inertia (mass) space.</summary>
    [Serializable]
    public struct PhysicsVelocity : IComponentData
    {
        public float3 Linear;
        public float3 Angular;
    }

    /// <summary>Inverse mass data; InverseMass 0 means infinite mass (kinematic).</summary>
    [Serializable]
    public struct PhysicsMass : IComponentData
    {
        public RigidTransform Transform;      // centre of mass and inertia orientation, in body space
        public float InverseMass;
        public float3 InverseInertia;
        public float AngularExpansionFactor;

        public float3 CenterOfMass { get => Transform.pos; set => Transform.pos = value; }
        public quaternion InertiaOrientation { get => Transform.rot; set => Transform.rot = value; }

        /// <summary>
        /// A mass of zero or less gives inverse mass 0 in this stub, which makes an immovable body.
        /// Unity Physics' CreateDynamic checks that the mass is positive and finite and throws
        /// otherwise.
        /// </summary>
        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            float3 it = massProperties.MassDistribution.InertiaTensor * mass;
            return new PhysicsMass
            {
                Transform = massProperties.MassDistribution.Transform,
                InverseMass = mass > 0 ? 1f / mass : 0f,
                InverseInertia = new float3(it.x > 0 ? 1f / it.x : 0f, it.y > 0 ? 1f / it.y : 0f, it.z > 0 ? 1f / it.z : 0f),
                AngularExpansionFactor = massProperties.AngularExpansionFactor,
            };
        }

        public static PhysicsMass CreateKinematic(MassProperties massProperties) => new PhysicsMass
        {
            Transform = massProperties.MassDistribution.Transform,
            AngularExpansionFactor = massProperties.AngularExpansionFactor,
        };
    }

    [Serializable]
    public struct PhysicsDamping : IComponentData
    {
        public float Linear;
        public float Angular;
    }

    [Serializable]
    public struct PhysicsGravityFactor : IComponentData
    {
        public float Value;
    }

    /// <summary>A body takes part in the simulation and in queries only while it has this component.</summary>
    [Serializable]
    public struct PhysicsWorldIndex : ISharedComponentData, IEquatable<PhysicsWorldIndex>
    {
        public uint Value;
        public PhysicsWorldIndex(uint worldIndex = 0) { Value = worldIndex; }
        public bool Equals(PhysicsWorldIndex other) => Value == other.Value;
        public override bool Equals(object obj) => obj is PhysicsWorldIndex o && Equals(o);
        public override int GetHashCode() => (int)Value;
    }

    /// <summary>Optional singleton; without it gravity is zero.</summary>
    [Serializable]
    public struct PhysicsStep : IComponentData
    {
        /// <summary>
        /// Only gravity is held in this stub. In Unity Physics a world with no PhysicsStep
        /// singleton runs with PhysicsStep.Default, whose gravity is about -9.81 along Y rather
        /// than zero.
        /// </summary>
        public float3 Gravity;
    }

    /// <summary>The collision shape of a body: a blob in unmanaged memory (see Collider).</summary>
    public struct PhysicsCollider : IComponentData
    {
        public BlobAssetReference<Collider> Value;

        public bool IsValid => Value.IsCreated;
        public unsafe Collider* ColliderPtr => (Collider*)Value.GetUnsafePtr();
        /// <summary>
        /// A blob that is not created gives all-zero mass properties here. Unity Physics returns
        /// MassProperties.UnitSphere instead.
        /// </summary>
        public unsafe MassProperties MassProperties => Value.IsCreated ? ColliderPtr->MassProperties : default;
    }

    [Serializable]
    public struct MassDistribution
    {
        public RigidTransform Transform;   // centre of mass and principal axes
        public float3 InertiaTensor;       // for unit mass
    }

    [Serializable]
    public struct MassProperties
    {
        public MassDistribution MassDistribution;
        public float Volume;
        public float AngularExpansionFactor;
    }

    /// <summary>Bodies A and B can collide if (A.BelongsTo &amp; B.CollidesWith) != 0 and (B.BelongsTo &amp; A.CollidesWith) != 0.</summary>
    [Serializable]
    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;   // same positive index: always collide; same negative index: never

        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = 0xffffffff, CollidesWith = 0xffffffff };
        public static readonly CollisionFilter Zero = default;

        public bool IsEmpty => BelongsTo == 0 || CollidesWith == 0;

        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex != 0 && a.GroupIndex == b.GroupIndex) return a.GroupIndex > 0;
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }

        public bool Equals(CollisionFilter o) => BelongsTo == o.BelongsTo && CollidesWith == o.CollidesWith && GroupIndex == o.GroupIndex;
        public override bool Equals(object obj) => obj is CollisionFilter o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(BelongsTo, CollidesWith, GroupIndex);
        public override string ToString() => $"CollisionFilter(BelongsTo={BelongsTo:X8}, CollidesWith={CollidesWith:X8}, Group={GroupIndex})";
    }

    public enum CollisionResponsePolicy : byte
    {
        Collide = 0,
        RaiseTriggerEvents = 1,
        CollideRaiseCollisionEvents = 2,
        None = 3,
    }

    /// <summary>Surface material stored in each collider blob.</summary>
    [Serializable]
    public struct Material : IEquatable<Material>
    {
        public enum CombinePolicy : byte { GeometricMean, Minimum, Maximum, ArithmeticMean }

        public CollisionResponsePolicy CollisionResponse;
        public CombinePolicy FrictionCombinePolicy;
        public CombinePolicy RestitutionCombinePolicy;
        public byte CustomTags;
        public float Friction;
        public float Restitution;

        public static readonly Material Default = new Material
        {
            CollisionResponse = CollisionResponsePolicy.Collide,
            FrictionCombinePolicy = CombinePolicy.GeometricMean,
            RestitutionCombinePolicy = CombinePolicy.Maximum,
            Friction = 0.5f,
        };

        /// <summary>None wins over triggers, triggers over collision events, events over plain Collide.</summary>
        internal static CollisionResponsePolicy CombineResponse(CollisionResponsePolicy a, CollisionResponsePolicy b)
        {
            if (a == CollisionResponsePolicy.None || b == CollisionResponsePolicy.None) return CollisionResponsePolicy.None;
            if (a == CollisionResponsePolicy.RaiseTriggerEvents || b == CollisionResponsePolicy.RaiseTriggerEvents) return CollisionResponsePolicy.RaiseTriggerEvents;
            if (a == CollisionResponsePolicy.CollideRaiseCollisionEvents || b == CollisionResponsePolicy.CollideRaiseCollisionEvents) return CollisionResponsePolicy.CollideRaiseCollisionEvents;
            return CollisionResponsePolicy.Collide;
        }

        internal static float Combine(float a, float b, CombinePolicy pa, CombinePolicy pb)
        {
            switch (pa > pb ? pa : pb)
            {
                case CombinePolicy.Minimum: return MathF.Min(a, b);
                case CombinePolicy.Maximum: return MathF.Max(a, b);
                case CombinePolicy.ArithmeticMean: return 0.5f * (a + b);
                default: return MathF.Sqrt(a * b);
            }
        }

        public bool Equals(Material o) => CollisionResponse == o.CollisionResponse && FrictionCombinePolicy == o.FrictionCombinePolicy
            && RestitutionCombinePolicy == o.RestitutionCombinePolicy && CustomTags == o.CustomTags && Friction == o.Friction && Restitution == o.Restitution;
        public override bool Equals(object obj) => obj is Material o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(CollisionResponse, CustomTags, Friction, Restitution);
    }
}
