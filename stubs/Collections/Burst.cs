// Stand-in for Unity.Burst: BurstCompileAttribute (no effect), and the Unity.Burst.Intrinsics namespace.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly | AttributeTargets.Interface)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
        public bool CompileSynchronously { get; set; }
        public bool DisableSafetyChecks { get; set; }
        public bool Debug { get; set; }
    }
}

namespace Unity.Burst.Intrinsics
{
    /// <summary>A 128-bit vector value (only here so the namespace exists).</summary>
    public struct v128 { public ulong ULong0, ULong1; }
}
