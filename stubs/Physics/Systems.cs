// Stand-in for Unity.Physics.Systems and Unity.Physics.GraphicsIntegration (Unity Physics package): system groups, the physics step systems and smoothing components.
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics.Systems
{
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateBefore(typeof(PhysicsSystemGroup))]
    public partial class BeforePhysicsSystemGroup : ComponentSystemGroup { }

    /// <summary>BuildPhysicsWorld -> StepPhysicsWorld -> ExportPhysicsWorld, once per fixed step.</summary>
    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(BeforePhysicsSystemGroup))]
    [UpdateBefore(typeof(AfterPhysicsSystemGroup))]
    public partial class PhysicsSystemGroup : ComponentSystemGroup { }

    [UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
    [UpdateAfter(typeof(PhysicsSystemGroup))]
    public partial class AfterPhysicsSystemGroup : ComponentSystemGroup { }

    /// <summary>Gathers the bodies (PhysicsCollider + LocalTransform + PhysicsWorldIndex) and owns the physics singletons.</summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateBefore(typeof(StepPhysicsWorld))]
    public partial class BuildPhysicsWorld : SystemBase
    {
        internal PhysicsEngine Engine;

        protected override void OnCreate()
        {
            Engine = PhysicsEngine.Create(World);
            Engine.CreateSingletons();
        }

        protected override void OnUpdate() => Engine.Build();
    }

    /// <summary>Integrates velocities, resolves contacts and records this step's trigger and collision events.</summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(BuildPhysicsWorld))]
    [UpdateBefore(typeof(ExportPhysicsWorld))]
    public partial class StepPhysicsWorld : SystemBase
    {
        protected override void OnUpdate() => PhysicsEngine.Of(World)?.Step(World.Time.DeltaTime);
    }

    /// <summary>Writes LocalTransform and PhysicsVelocity of the motion bodies back to their entities.</summary>
    [UpdateInGroup(typeof(PhysicsSystemGroup))]
    [UpdateAfter(typeof(StepPhysicsWorld))]
    public partial class ExportPhysicsWorld : SystemBase
    {
        protected override void OnUpdate() => PhysicsEngine.Of(World)?.Export();
    }
}

namespace Unity.Physics.GraphicsIntegration
{
    public struct PhysicsGraphicalSmoothing : IComponentData
    {
        public PhysicsVelocity CurrentVelocity;
        public byte ApplySmoothing;
    }

    public struct PhysicsGraphicalInterpolationBuffer : IComponentData
    {
        public RigidTransform PreviousTransform;
        public PhysicsVelocity PreviousVelocity;
    }

    /// <summary>Graphical smoothing of rigid bodies: a no-op here (rendering reads the simulated pose).</summary>
    [UpdateInGroup(typeof(TransformSystemGroup))]
    [UpdateBefore(typeof(LocalToWorldSystem))]
    public partial class SmoothRigidBodiesGraphicalMotion : SystemBase
    {
        protected override void OnUpdate() { }
    }
}
