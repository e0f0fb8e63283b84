using UnityEngine;

// This kind of movement should have the lookat = at custom target
public class Movement_LaunchTowardsYou : Movement_Base
{
    public override void ApplyFixedUpdateMovement()
    {
        var dir = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position - this.transform.position;
        // Re-aimed at the player every physics step, so it homes in.
        ShipOwnerRef.RigidBodyRef.velocity = dir.normalized * MovementSpeed * CursedSpeedMultiplier;
    }
}
