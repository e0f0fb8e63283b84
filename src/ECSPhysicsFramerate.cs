/*
 * Each update sets the fixed-step group's timestep to 1/30 s, about 0.0333 s, so physics steps
 * thirty times per simulated second.
 */
using Unity.Entities;
using Unity.Mathematics;

public partial class ECSPhysicsFramerate : SystemBase
{
	public const float PhysicsFPS = 30.0f;

	FixedStepSimulationSystemGroup FixedStepSimulation;

	protected override void OnCreate()
	{
		base.OnCreate();

		FixedStepSimulation = World.GetExistingSystemManaged<FixedStepSimulationSystemGroup>();
	}

	protected override void OnUpdate()
	{
		float timeStep = 1.0f / PhysicsFPS;

		FixedStepSimulation.Timestep = timeStep;
	}
}
