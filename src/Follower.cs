//Follows Player always through Vector direction -> towards player pos * movement speed
using UnityEngine;

public class Follower : Movement_Base
{
    /// <summary>
    /// Speed is constant; only the heading is recomputed toward the player each physics step.
    /// </summary>
    public override void ApplyFixedUpdateMovement()
    {
        Vector3 directionTowardsLastPlayerPos = (WaveSpawner.Instance.PlayerShip.transform.position - transform.position);
        ShipOwnerRef.RigidBodyRef.velocity = directionTowardsLastPlayerPos.normalized * MovementSpeed * CursedSpeedMultiplier;
    }
}
