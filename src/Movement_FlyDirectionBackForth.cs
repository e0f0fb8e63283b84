/*
 * Keeps the ship flying at constant speed along CurrentDirection, a public world-space vector.
 */
using UnityEngine;

public class Movement_FlyDirectionBackForth : Movement_Base
{
    public Vector3 CurrentDirection = Vector3.right; // Global 3rd person

    public override void ApplyFixedUpdateMovement()
    {
        ShipOwnerRef.RigidBodyRef.velocity = CurrentDirection * MovementSpeed * CursedSpeedMultiplier;
    }
}
