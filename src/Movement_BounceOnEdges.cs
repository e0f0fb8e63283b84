/*
 * Flies at constant speed in one world direction and, on each collision passed to OnShipCollided,
 * reverses to point against the collision impulse.
 */
using UnityEngine;

public class Movement_BounceOnEdges : Movement_Base
{
    public Vector3 CurrentDirection = Vector3.right; // Global 3rd person

    public override void ApplyFixedUpdateMovement()
    {
        ShipOwnerRef.RigidBodyRef.velocity = CurrentDirection * MovementSpeed * CursedSpeedMultiplier;
    }

    public override void OnShipCollided(Collision collision)
    {
        base.OnShipCollided(collision);

        CurrentDirection = -collision.impulse.normalized;
    }
}
