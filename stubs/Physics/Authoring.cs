// Stand-in for Unity.Physics.Authoring (Unity Physics package): category tags, material template, shape and body authoring.
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics.GraphicsIntegration;
using UnityEngine;

namespace Unity.Physics.Authoring
{
    /// <summary>32 physics categories as bools; Value is the bit mask (bit i = Category i).</summary>
    [Serializable]
    public struct PhysicsCategoryTags
    {
        public static PhysicsCategoryTags Everything => new PhysicsCategoryTags { Value = ~0u };
        public static PhysicsCategoryTags Nothing => default;

        public bool Category00, Category01, Category02, Category03, Category04, Category05, Category06, Category07;
        public bool Category08, Category09, Category10, Category11, Category12, Category13, Category14, Category15;
        public bool Category16, Category17, Category18, Category19, Category20, Category21, Category22, Category23;
        public bool Category24, Category25, Category26, Category27, Category28, Category29, Category30, Category31;

        public uint Value
        {
            get => (Category00 ? 1u << 0 : 0) | (Category01 ? 1u << 1 : 0) | (Category02 ? 1u << 2 : 0) | (Category03 ? 1u << 3 : 0) | (Category04 ? 1u << 4 : 0) | (Category05 ? 1u << 5 : 0) | (Category06 ? 1u << 6 : 0) | (Category07 ? 1u << 7 : 0)
                | (Category08 ? 1u << 8 : 0) | (Category09 ? 1u << 9 : 0) | (Category10 ? 1u << 10 : 0) | (Category11 ? 1u << 11 : 0) | (Category12 ? 1u << 12 : 0) | (Category13 ? 1u << 13 : 0) | (Category14 ? 1u << 14 : 0) | (Category15 ? 1u << 15 : 0)
                | (Category16 ? 1u << 16 : 0) | (Category17 ? 1u << 17 : 0) | (Category18 ? 1u << 18 : 0) | (Category19 ? 1u << 19 : 0) | (Category20 ? 1u << 20 : 0) | (Category21 ? 1u << 21 : 0) | (Category22 ? 1u << 22 : 0) | (Category23 ? 1u << 23 : 0)
                | (Category24 ? 1u << 24 : 0) | (Category25 ? 1u << 25 : 0) | (Category26 ? 1u << 26 : 0) | (Category27 ? 1u << 27 : 0) | (Category28 ? 1u << 28 : 0) | (Category29 ? 1u << 29 : 0) | (Category30 ? 1u << 30 : 0) | (Category31 ? 1u << 31 : 0);
            set
            {
                Category00 = (value & 1u << 0) != 0; Category01 = (value & 1u << 1) != 0; Category02 = (value & 1u << 2) != 0; Category03 = (value & 1u << 3) != 0; Category04 = (value & 1u << 4) != 0; Category05 = (value & 1u << 5) != 0; Category06 = (value & 1u << 6) != 0; Category07 = (value & 1u << 7) != 0;
                Category08 = (value & 1u << 8) != 0; Category09 = (value & 1u << 9) != 0; Category10 = (value & 1u << 10) != 0; Category11 = (value & 1u << 11) != 0; Category12 = (value & 1u << 12) != 0; Category13 = (value & 1u << 13) != 0; Category14 = (value & 1u << 14) != 0; Category15 = (value & 1u << 15) != 0;
                Category16 = (value & 1u << 16) != 0; Category17 = (value & 1u << 17) != 0; Category18 = (value & 1u << 18) != 0; Category19 = (value & 1u << 19) != 0; Category20 = (value & 1u << 20) != 0; Category21 = (value & 1u << 21) != 0; Category22 = (value & 1u << 22) != 0; Category23 = (value & 1u << 23) != 0;
                Category24 = (value & 1u << 24) != 0; Category25 = (value & 1u << 25) != 0; Category26 = (value & 1u << 26) != 0; Category27 = (value & 1u << 27) != 0; Category28 = (value & 1u << 28) != 0; Category29 = (value & 1u << 29) != 0; Category30 = (value & 1u << 30) != 0; Category31 = (value & 1u << 31) != 0;
            }
        }
    }

    [Serializable]
    public struct CustomPhysicsMaterialTags
    {
        public byte Value;
    }

    [Serializable]
    public struct PhysicsMaterialCoefficient
    {
        public float Value;
        public Material.CombinePolicy CombineMode;
    }

    /// <summary>Shared material settings; a PhysicsShapeAuthoring that references one takes filter and material from it.</summary>
    public class PhysicsMaterialTemplate : ScriptableObject
    {
        public PhysicsCategoryTags BelongsTo = PhysicsCategoryTags.Everything;
        public PhysicsCategoryTags CollidesWith = PhysicsCategoryTags.Everything;
        public CollisionResponsePolicy CollisionResponse = CollisionResponsePolicy.Collide;
        public CustomPhysicsMaterialTags CustomTags;
        public PhysicsMaterialCoefficient Friction = new PhysicsMaterialCoefficient { Value = 0.5f, CombineMode = Material.CombinePolicy.GeometricMean };
        public PhysicsMaterialCoefficient Restitution = new PhysicsMaterialCoefficient { Value = 0f, CombineMode = Material.CombinePolicy.Maximum };
    }

    /// <summary>ConvexHull and Mesh are approximated by the box of Size.</summary>
    public enum ShapeType { Box, Capsule, Sphere, ConvexHull, Mesh }

    /// <summary>
    /// Collision shape of the body on this GameObject (with a PhysicsBodyAuthoring) or, alone, a static body.
    /// Geometry is in the GameObject's unscaled local space; the entity's uniform LocalTransform.Scale scales it.
    /// RaiseTriggerEvents makes a trigger; CollideRaiseCollisionEvents a solid that reports collision events.
    /// </summary>
    public class PhysicsShapeAuthoring : MonoBehaviour
    {
        public ShapeType ShapeType = ShapeType.Box;
        public Vector3 Center;
        public Quaternion Orientation = Quaternion.identity;   // box axes; a capsule lies along its local Z
        public Vector3 Size = Vector3.one;                      // box full size
        public float Radius = 0.5f;                             // sphere, capsule
        public float Height = 2f;                               // capsule length including both caps

        public PhysicsMaterialTemplate MaterialTemplate;        // when set, overrides the five fields below
        public PhysicsCategoryTags BelongsTo = PhysicsCategoryTags.Everything;
        public PhysicsCategoryTags CollidesWith = PhysicsCategoryTags.Everything;
        public CollisionResponsePolicy CollisionResponse = CollisionResponsePolicy.Collide;
        public PhysicsMaterialCoefficient Friction = new PhysicsMaterialCoefficient { Value = 0.5f, CombineMode = Material.CombinePolicy.GeometricMean };
        public PhysicsMaterialCoefficient Restitution = new PhysicsMaterialCoefficient { Value = 0f, CombineMode = Material.CombinePolicy.Maximum };

        internal CollisionFilter Filter => MaterialTemplate != null
            ? new CollisionFilter { BelongsTo = MaterialTemplate.BelongsTo.Value, CollidesWith = MaterialTemplate.CollidesWith.Value }
            : new CollisionFilter { BelongsTo = BelongsTo.Value, CollidesWith = CollidesWith.Value };

        internal Material Material
        {
            get
            {
                var t = MaterialTemplate;
                var m = Material.Default;
                m.CollisionResponse = t != null ? t.CollisionResponse : CollisionResponse;
                // Without a template the custom tags are always 0, because this stub's shape has
                // no tags field of its own. The Unity Physics shape authoring carries its own
                // custom tags.
                m.CustomTags = t != null ? t.CustomTags.Value : (byte)0;
                var f = t != null ? t.Friction : Friction;
                var r = t != null ? t.Restitution : Restitution;
                m.Friction = f.Value; m.FrictionCombinePolicy = f.CombineMode;
                m.Restitution = r.Value; m.RestitutionCombinePolicy = r.CombineMode;
                return m;
            }
        }

        /// <summary>
        /// The blob is built once and kept for the component's life, so edits to the shape fields
        /// after the first bake do not reach it in this stub. Unity Physics builds the collider
        /// from the current settings on each bake.
        /// </summary>
        [NonSerialized] BlobAssetReference<Collider> m_Baked;

        /// <summary>One blob per authoring component: every entity baked from it (and their instances) shares it.</summary>
        internal BlobAssetReference<Collider> BakedCollider() => m_Baked.IsCreated ? m_Baked : (m_Baked = CreateCollider());

        internal BlobAssetReference<Collider> CreateCollider()
        {
            float3 c = Center;
            quaternion o = PMath.Valid(Orientation);
            switch (ShapeType)
            {
                case ShapeType.Sphere:
                    return SphereCollider.Create(new SphereGeometry { Center = c, Radius = Radius }, Filter, Material);
                case ShapeType.Capsule:
                    float3 half = PMath.Rotate(o, new float3(0, 0, MathF.Max(0f, Height * 0.5f - Radius)));
                    return CapsuleCollider.Create(new CapsuleGeometry { Vertex0 = c - half, Vertex1 = c + half, Radius = Radius }, Filter, Material);
                default:
                    return BoxCollider.Create(new BoxGeometry { Center = c, Orientation = o, Size = Size }, Filter, Material);
            }
        }
    }

    public enum BodyMotionType { Dynamic, Kinematic, Static }
    public enum BodySmoothing { None, Interpolation, Extrapolation }

    /// <summary>Makes the GameObject a rigid body (its shape comes from the PhysicsShapeAuthoring on the same GameObject).</summary>
    public class PhysicsBodyAuthoring : MonoBehaviour
    {
        public BodyMotionType MotionType = BodyMotionType.Dynamic;
        public BodySmoothing Smoothing = BodySmoothing.None;      // Interpolation/Extrapolation add the graphical smoothing components
        public float Mass = 1f;
        public float LinearDamping = 0.01f;
        public float AngularDamping = 0.05f;
        public float GravityFactor = 1f;
    }

    /// <summary>Built-in baker: PhysicsCollider + PhysicsWorldIndex; the entity becomes an unparented body.</summary>
    internal sealed class PhysicsShapeBaker : Baker<PhysicsShapeAuthoring>
    {
        /// <summary>
        /// Each shape becomes the collider of its own entity here. Unity Physics instead merges
        /// shapes on child GameObjects into one compound collider on the body's entity.
        /// </summary>
        public override void Bake(PhysicsShapeAuthoring authoring)
        {
            var e = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(e, new PhysicsCollider { Value = authoring.BakedCollider() });
            AddSharedComponent(e, new PhysicsWorldIndex());
            SetAsPhysicsBody(e);
        }
    }

    /// <summary>Built-in baker: velocity, mass, damping, gravity factor and smoothing components by motion type.</summary>
    internal sealed class PhysicsBodyBaker : Baker<PhysicsBodyAuthoring>
    {
        public override void Bake(PhysicsBodyAuthoring authoring)
        {
            var e = GetEntity(TransformUsageFlags.Dynamic);
            AddSharedComponent(e, new PhysicsWorldIndex());
            SetAsPhysicsBody(e);
            if (authoring.MotionType == BodyMotionType.Static) return;
            var shape = authoring.GetComponent<PhysicsShapeAuthoring>();
            // With no shape, this stub uses inertia 0.1 on each axis and volume 1. Unity Physics
            // falls back to MassProperties.UnitSphere, with inertia 0.4 and volume 4/3·π.
            var massProperties = shape != null ? new PhysicsCollider { Value = shape.BakedCollider() }.MassProperties
                : new MassProperties { MassDistribution = new MassDistribution { Transform = RigidTransform.identity, InertiaTensor = new float3(0.1f) }, Volume = 1f };
            // The velocity always starts at zero. The Unity Physics body authoring also takes an
            // initial linear and angular velocity, which this stub has no fields for.
            AddComponent(e, new PhysicsVelocity());
            if (authoring.MotionType == BodyMotionType.Dynamic)
            {
                AddComponent(e, PhysicsMass.CreateDynamic(massProperties, authoring.Mass));
                AddComponent(e, new PhysicsDamping { Linear = authoring.LinearDamping, Angular = authoring.AngularDamping });
                if (authoring.GravityFactor != 1f) AddComponent(e, new PhysicsGravityFactor { Value = authoring.GravityFactor });
            }
            else
            {
                AddComponent(e, PhysicsMass.CreateKinematic(massProperties));
                AddComponent(e, new PhysicsGravityFactor { Value = 0f });
            }
            // Both Interpolation and Extrapolation add the interpolation buffer here. In Unity
            // Physics only Interpolation adds PhysicsGraphicalInterpolationBuffer, and
            // Extrapolation gets PhysicsGraphicalSmoothing alone.
            if (authoring.Smoothing != BodySmoothing.None)
            {
                AddComponent(e, new PhysicsGraphicalSmoothing { ApplySmoothing = 1 });
                AddComponent(e, new PhysicsGraphicalInterpolationBuffer { PreviousTransform = RigidTransform.identity });
            }
        }
    }
}
