/*
 * Moves a ship straight at the player's current position each physics step. While CanAccelerate
 * holds, speed ramps from zero up to the inspector MovementSpeed; once it is off, speed never
 * drops below NonAccelerationMovementSpeed.
 */
using UnityEngine;

//Accels towards Player Position until has Max movement Speed
public class Accelerator : Movement_Base
{
    [SerializeField] private float _acceleration; //Accel in MindlessFloat/s
    public bool CanAccelerate = true;
    public float NonAccelerationMovementSpeed = 1f;
    private float _maxSpeed;

    protected override void Start()
    {
        base.Start();
        // The inspector MovementSpeed becomes the cap, then speed restarts at zero; with
        // acceleration 2 and a 0.02 s step, each step adds 0.04.
        _maxSpeed = MovementSpeed;
        MovementSpeed = 0;
    }

    public override void ApplyFixedUpdateMovement()
    {
        //Acceleration
        if (MovementSpeed < _maxSpeed && CanAccelerate)
        {
            MovementSpeed += _acceleration * Time.fixedDeltaTime;
        }

        if (!CanAccelerate && MovementSpeed < NonAccelerationMovementSpeed)
        {
            MovementSpeed = NonAccelerationMovementSpeed;
        }

        //Movement
        Vector3 directionTowardsLastPlayerPos = (WaveSpawner.Instance.PlayerShip.transform.position - transform.position);       
        ShipOwnerRef.RigidBodyRef.velocity = directionTowardsLastPlayerPos.normalized * MovementSpeed * CursedSpeedMultiplier;
    }
}
