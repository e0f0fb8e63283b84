/*
 * Moves a ship around a circle whose radius swings sinusoidally about _radius, while the circle's
 * center creeps toward the player on each physics step. Start snaps the ship onto the circle's
 * starting point. ApplyFixedUpdateMovement then advances time, recomputes the target point and
 * steers the rigidbody toward it.
 */
using DG.Tweening;
using UnityEngine;

public class Rotator : Movement_Base
{
    [SerializeField] float _radius = 9;
    [SerializeField] float _fluctuationAmplitude = 1;
    [SerializeField] float _fluctuationFrequency = 0.5f;
    [SerializeField] float _speedTowardsPlayer; 

    float currentRadius;
    float _timePassed;

    Vector3 _center;

    float _rotationSpeed;

    Vector3 targetPos;

    private void OnDrawGizmos()
    {
        Gizmos.DrawCube(targetPos, Vector3.one * 0.5f);
    }

    protected override void Start()
    {
        base.Start();

        // At time zero the sine term is 0, so the ship is placed _radius units along +X from its
        // spawn point. The trail is off during this jump so it draws no streak.
        _center = transform.position;
        GetComponent<TrailRenderer>().enabled = false;

        // Angular speed grows with MovementSpeed and shrinks as the radius grows; a speed of 0.1
        // and a radius of 9 give about 0.56.
        _rotationSpeed = MovementSpeed / 0.02f / _radius;

        currentRadius = _fluctuationAmplitude * Mathf.Sin(_fluctuationFrequency * _timePassed) + _radius;

        var xPos = currentRadius * Mathf.Cos(_timePassed * _rotationSpeed * Mathf.Deg2Rad);
        var zPos = currentRadius * Mathf.Sin(_timePassed * _rotationSpeed * Mathf.Deg2Rad);

        targetPos = new Vector3(xPos, 0, zPos);

        targetPos = Quaternion.AngleAxis(_timePassed * _rotationSpeed * Mathf.Deg2Rad, Vector3.up) * targetPos;
        targetPos += _center;

        transform.position = targetPos;

        GetComponent<TrailRenderer>().enabled = true;
    }

    public override void ApplyFixedUpdateMovement()
    {
        _timePassed += Time.fixedDeltaTime;

        currentRadius = _fluctuationAmplitude * Mathf.Sin(_fluctuationFrequency * _timePassed) + _radius;

        var xPos = currentRadius * Mathf.Cos(_timePassed * _rotationSpeed * Mathf.Deg2Rad * CursedSpeedMultiplier);
        var zPos = currentRadius * Mathf.Sin(_timePassed * _rotationSpeed * Mathf.Deg2Rad * CursedSpeedMultiplier);

        targetPos = new Vector3(xPos, 0, zPos);

        targetPos = Quaternion.AngleAxis(_timePassed * _rotationSpeed * Mathf.Deg2Rad * CursedSpeedMultiplier, Vector3.up) * targetPos;

        // The center moves at most _speedTowardsPlayer * MovementSpeed * CursedSpeedMultiplier
        // units per step.
        _center = Vector3.MoveTowards(_center, WaveSpawner.Instance.PlayerShip.transform.position, _speedTowardsPlayer * MovementSpeed * CursedSpeedMultiplier);

        targetPos += _center;
        CustomTargetToLookAt = targetPos;

        var dir = targetPos - transform.position;
        // Clamp01 of the distance slows the ship once it is within one unit of the target, so it
        // eases in rather than overshooting.
        ShipOwnerRef.RigidBodyRef.velocity = dir.normalized * Mathf.Clamp01(dir.magnitude) * MovementSpeed * CursedSpeedMultiplier; ;


    }

}
