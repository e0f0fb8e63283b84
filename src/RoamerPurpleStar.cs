using System.Collections;
using UnityEngine;
using DG.Tweening;

// Should wander on the scene
// Every randomInterval, a random direction is chosen
// The spawn and move should be outside the arena
// When the direction provided by the random function is towards the arena, then a raycast is casted beforehand
// for raycastDistance: if the raycast hits something, the direction is changed in a manner that the final vector used is
// the reflection vector. Gradually go towards that direction.
// This script should take in consideration the entire 3D space.
// There should be a function that measures if the enemy is in bounds or out side of the arena, if it's outside put it back in with a
// perpendicular manauver. When the ship enters the arena, the enemy ship should start wandering again
public class RoamerPurpleStar : Movement_Base
{
    [SerializeField] private float _randomRotationInterval = 4f;

    [Header("Rotation")]
    [SerializeField] private float _randomRotationAngle = 0f;

    [Header("Course correction manauver")]
    [SerializeField] private float _raycastDistanceWallCheck = 3f;

    [SerializeField] private LayerMask _raycastInteractions;
    [SerializeField] private float _courseCorrectionManeuverDuration = 1.5f;

    private float _angle;
    private Vector3 _currentDirection = Vector3.zero;
    private float _timePassed;
    private bool _isDoingCorrectionManauver = false;
    private bool _isOutsideArena = false;
    private Vector3 _randomPosInsideArena = Vector3.zero;
    private float _timePassed_CheckOutsideArena = 0;

    ///////////////////////////////////


    protected override void Start()
    {
        base.Start();
        _isOutsideArena = Helpers.IsOutsideArena(transform.position);

        // The return point is a random arena point within 50 units of the world origin.
        _randomPosInsideArena = GetAwayFromCenterPosition(50);
        _currentDirection = (GetRandomPositionInsideArena(5) - transform.position).normalized;
    }

    public override void ApplyFixedUpdateMovement()
    {
        // If outside arena
        if (_isOutsideArena)
        {
            MoveTowardsArena();
            return;
        }

        _timePassed_CheckOutsideArena += Time.fixedDeltaTime;
        // The arena check runs only every 5 seconds of in-arena flight.
        if(_timePassed_CheckOutsideArena > 5)
        {
            _isOutsideArena = Helpers.IsOutsideArena(transform.position);
            _timePassed_CheckOutsideArena = 0;
        }

        // Do the random direction change if not doing a course correction maneuver
        if (!_isDoingCorrectionManauver)
        {
            // Any internal direction manauvers should use the already present velocity of the ship
            if (ShipOwnerRef.RigidBodyRef.velocity.magnitude != 0)
                _currentDirection = Quaternion.AngleAxis(_angle, Vector3.up) * ShipOwnerRef.RigidBodyRef.velocity.normalized;

            _timePassed += Time.fixedDeltaTime;


            // Check new direction for walls
            Ray ray = new Ray(transform.position, ShipOwnerRef.RigidBodyRef.velocity.normalized);
            // Raycasts along the actual velocity, which includes external forces.
            if (Physics.Raycast(ray, out RaycastHit hitInfo, _raycastDistanceWallCheck, _raycastInteractions))
            {
                Debug.DrawRay(ray.origin, ray.direction * hitInfo.distance, Color.red, 1);
                Vector3 normal = hitInfo.normal;
                Vector3 reflectedDirection = Vector3.Reflect(ray.direction, normal);

                // The flag set by the coroutine stops more raycasts and turns during the maneuver.
                StartCoroutine(CorrectionManauver(reflectedDirection));
            }
            else if (_timePassed > _randomRotationInterval)
            {
                // _angle is applied every step, so this angle gives a turn rate per step, not a
                // single turn.
                _angle = UnityEngine.Random.Range(-_randomRotationAngle, _randomRotationAngle);
                _timePassed = 0f;
            }
        }

        // Velocity follows _currentDirection every step, so the coroutine's lerped direction takes
        // effect here.
        ShipOwnerRef.RigidBodyRef.velocity = _currentDirection * MovementSpeed * CursedSpeedMultiplier;
    }

    protected override void CustomLookAt()
    {
        // No custom lookat needed
    }

    // When the location is outside the arena
    private void MoveTowardsArena()
    {
        _currentDirection = (_randomPosInsideArena - transform.position).normalized;
        // The return point is fixed at Start, so every re-entry heads to the same spot.
        ShipOwnerRef.RigidBodyRef.velocity = _currentDirection * MovementSpeed * CursedSpeedMultiplier;

        if (!Helpers.IsOutsideArena(transform.position))
        {
            _isOutsideArena = false;
        }
    }

    IEnumerator CorrectionManauver(Vector3 targetDirection)
    {
        _isDoingCorrectionManauver = true;

        float time = 0f;
        Vector3 startingDirection = _currentDirection;
        while (time < _courseCorrectionManeuverDuration)
        {
            // The lerped vector is not normalized, so speed drops partway through the turn.
            _currentDirection = Vector3.Lerp(startingDirection, targetDirection, time / _courseCorrectionManeuverDuration);
            // Uses deltaTime and a per-frame yield, so the maneuver time is in frames, not physics
            // steps.
            time += Time.deltaTime;
            yield return null;
        }
        _currentDirection = targetDirection;

        _isDoingCorrectionManauver = false;
    }

    private Vector3 GetRandomPositionInsideArena(float minimumDistanceFromCurrentPos)
    {
        Vector3 randomPos = Vector3.zero;
        do
        {
            float xPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2);
            float zPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2);
            randomPos = new Vector3(xPos, 0, zPos);
        } while (Vector3.Distance(transform.position, randomPos) <= minimumDistanceFromCurrentPos);

        return randomPos;
    }

    // In Local position
    private Vector3 GetAwayFromCenterPosition(float maxDistanceFromCenter)
    {
        float xPos = 0;
        // Keeps trying arena points until one is within maxDistanceFromCenter of the origin.
        float zPos = 0;
        Vector3 randomPos;
        do
        {
            xPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2);
            zPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2);
            randomPos = new Vector3(xPos, 0, zPos);
        } while (Vector3.Distance(randomPos, Vector3.zero) > maxDistanceFromCenter);

        return randomPos;
    }
}
