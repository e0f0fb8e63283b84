// Stand-in for Unity.Entities (Entities 1.0): Entity, component marker interfaces, built-in tags, attributes, TimeData.
using System;

namespace Unity.Entities
{
    /// <summary>An entity id: Index plus Version, so a stale handle never aliases a recycled index.</summary>
    [Serializable]
    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        internal Entity(int index, int version) { Index = index; Version = version; }
        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData { }
    public interface IBufferElementData { }
    public interface ISharedComponentData { }

    /// <summary>Tag of baked prefab entities; queries skip them unless asked.</summary>
    public struct Prefab : IComponentData { }
    /// <summary>Tag of disabled entities; queries skip them unless IncludeDisabledEntities.</summary>
    public struct Disabled : IComponentData { }

    /// <summary>The entities instantiated and destroyed together with the root (element 0).</summary>
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
    }

    [Flags]
    public enum TransformUsageFlags { None = 0, Renderable = 1, Dynamic = 2, WorldSpace = 4, NonUniformScale = 8, ManualOverride = 16 }

    public readonly struct TimeData
    {
        public readonly double ElapsedTime;
        public readonly float DeltaTime;
        public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute
    {
        public Type SystemType { get; }
        public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute
    {
        public Type SystemType { get; }
        public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
    }

    /// <summary>The system updates only while at least one of its queries matches an entity.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class RequireMatchingQueriesForUpdateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly)]
    public sealed class DisableAutoCreationAttribute : Attribute { }
}

// Namespaces the game imports without using a member of them.
namespace Unity.Entities.Graphics { internal static class NamespaceAnchor { } }
namespace Unity.Entities.Serialization { internal static class NamespaceAnchor { } }
namespace Unity.Entities.CodeGeneratedJobForEach { internal static class NamespaceAnchor { } }
