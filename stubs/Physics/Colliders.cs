// Stand-in for Unity.Physics (Unity Physics package): collider blobs (Collider, SphereCollider, BoxCollider, CapsuleCollider).
using System;
using System.Runtime.InteropServices;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>
    /// Only three types exist here, numbered 0 to 2. The Unity Physics ColliderType also has
    /// Convex, Triangle, Quad, Cylinder, Mesh, Compound and Terrain, so its byte values differ.
    /// </summary>
    public enum ColliderType : byte { Sphere, Capsule, Box }

    [Serializable]
    public struct SphereGeometry
    {
        public float3 Center;
        public float Radius;
    }

    [Serializable]
    public struct BoxGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float3 Size;          // full extents
        public float BevelRadius;    // kept, not used by the narrow phase
    }

    [Serializable]
    public struct CapsuleGeometry
    {
        public float3 Vertex0;
        public float3 Vertex1;
        public float Radius;
    }

    /// <summary>Common first part of every collider blob; all collider structs start with it.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ColliderHeader
    {
        public ColliderType Type;
        public CollisionFilter Filter;
        public Material Material;
    }

    /// <summary>
    /// A collider blob in unmanaged memory. PhysicsCollider.ColliderPtr points at it and may be cast to the
    /// concrete struct of its Type; the simulation reads geometry and filter from it live every step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Collider
    {
        internal ColliderHeader Header;

        public ColliderType Type => Header.Type;
        public CollisionFilter GetCollisionFilter() => Header.Filter;
        public void SetCollisionFilter(CollisionFilter filter) => Header.Filter = filter;

        public unsafe MassProperties MassProperties
        {
            get
            {
                fixed (Collider* p = &this)
                {
                    switch (Header.Type)
                    {
                        case ColliderType.Sphere: return ((SphereCollider*)p)->MassProperties;
                        case ColliderType.Capsule: return ((CapsuleCollider*)p)->MassProperties;
                        default: return ((BoxCollider*)p)->MassProperties;
                    }
                }
            }
        }

        /// <summary>Every blob gets the size of the largest collider struct, so any cast stays inside it.</summary>
        internal static unsafe BlobAssetReference<Collider> Allocate(ColliderType type, CollisionFilter filter, Material material, out void* body)
        {
            int size = System.Math.Max(sizeof(BoxCollider), System.Math.Max(sizeof(SphereCollider), sizeof(CapsuleCollider)));
            var header = (ColliderHeader*)NativeMemory.AllocZeroed((nuint)size);
            header->Type = type;
            header->Filter = filter;
            header->Material = material;
            body = header;
            return BlobAssetReference<Collider>.StandInFromPointer(header);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SphereCollider
    {
        internal ColliderHeader Header;
        internal SphereGeometry m_Geometry;

        public ColliderType Type => Header.Type;
        public SphereGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }

        public MassProperties MassProperties
        {
            get
            {
                float r = m_Geometry.Radius;
                return new MassProperties
                {
                    MassDistribution = new MassDistribution { Transform = new RigidTransform(quaternion.identity, m_Geometry.Center), InertiaTensor = new float3(0.4f * r * r) },
                    Volume = 4f / 3f * MathF.PI * r * r * r,
                    AngularExpansionFactor = 0f,
                };
            }
        }

        public static BlobAssetReference<Collider> Create(SphereGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        /// <summary>
        /// No geometry check is made here. Unity Physics throws an ArgumentException for a negative
        /// or non-finite radius or a non-finite centre.
        /// </summary>
        public static unsafe BlobAssetReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = Collider.Allocate(ColliderType.Sphere, filter, material, out void* p);
            ((SphereCollider*)p)->m_Geometry = geometry;
            return blob;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BoxCollider
    {
        internal ColliderHeader Header;
        internal BoxGeometry m_Geometry;

        public ColliderType Type => Header.Type;
        public BoxGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }

        public MassProperties MassProperties
        {
            get
            {
                float3 s = m_Geometry.Size;
                float3 sq = s * s;
                // AngularExpansionFactor is fixed at 0 in this stub. Unity Physics derives it for
                // a box from the length of the half size minus the bevel radius.
                return new MassProperties
                {
                    MassDistribution = new MassDistribution
                    {
                        Transform = new RigidTransform(PMath.Valid(m_Geometry.Orientation), m_Geometry.Center),
                        InertiaTensor = new float3(sq.y + sq.z, sq.x + sq.z, sq.x + sq.y) * (1f / 12f),
                    },
                    Volume = s.x * s.y * s.z,
                    AngularExpansionFactor = 0f,
                };
            }
        }

        public static BlobAssetReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        /// <summary>
        /// Size and bevel radius go unchecked here. Unity Physics throws for a non-positive or
        /// non-finite size.
        /// </summary>
        public static unsafe BlobAssetReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = Collider.Allocate(ColliderType.Box, filter, material, out void* p);
            ((BoxCollider*)p)->m_Geometry = geometry;
            return blob;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CapsuleCollider
    {
        internal ColliderHeader Header;
        internal CapsuleGeometry m_Geometry;

        public ColliderType Type => Header.Type;
        public CapsuleGeometry Geometry { get => m_Geometry; set => m_Geometry = value; }

        /// <summary>Approximated: a solid cylinder of the capsule's length, inertia averaged over the axes.</summary>
        public MassProperties MassProperties
        {
            get
            {
                float r = m_Geometry.Radius;
                float3 d = m_Geometry.Vertex1 - m_Geometry.Vertex0;
                float h = MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z) + r;
                float i = (r * r * 0.5f + 2f * (3f * r * r + h * h) / 12f) / 3f;
                // AngularExpansionFactor is fixed at 0 here. Unity Physics gives a capsule half
                // the length of its segment.
                return new MassProperties
                {
                    MassDistribution = new MassDistribution { Transform = new RigidTransform(quaternion.identity, (m_Geometry.Vertex0 + m_Geometry.Vertex1) * 0.5f), InertiaTensor = new float3(i) },
                    Volume = MathF.PI * r * r * (h - r) + 4f / 3f * MathF.PI * r * r * r,
                    AngularExpansionFactor = 0f,
                };
            }
        }

        public static BlobAssetReference<Collider> Create(CapsuleGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);
        public static unsafe BlobAssetReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = Collider.Allocate(ColliderType.Capsule, filter, material, out void* p);
            ((CapsuleCollider*)p)->m_Geometry = geometry;
            return blob;
        }
    }
}
