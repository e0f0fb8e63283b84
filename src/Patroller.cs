/*
 * Moves an enemy ship through a looped list of waypoints, pausing at each one. Start builds
 * _currentWaypoints from the patrol mode: the given points as they are, the same points offset by
 * the spawn position, or a PathCreator's local points offset the same way. Each physics step
 * ApplyFixedUpdateMovement walks toward the next waypoint. Within 1 unit it advances the index,
 * faces the new target and starts a pause. SetSpecs, when used, must run before Start.
 */
using NaughtyAttributes;
using PathCreation;
using System.Collections;
using UnityEngine;

public class Patroller : Movement_Base
{
    [Header("Patrol Specs")]
    [SerializeField] private float _waitingTimeOnWaypoint = 0.7f;
    [SerializeField] private float _rotationalSpeedAtWaypoint = 3f;

    [Header("Linear Patrol")]
    [SerializeField, HideIf("_patrolMode", PatrolMode.globalCurved)]
    private Vector3[] _waypointsLinear = new Vector3[2] { Vector3.zero, Vector3.forward };
    [SerializeField] private PatrolMode _patrolMode = PatrolMode.globalLinear;

    // The minimum distance at which should the ship go to the next waypoint
    private readonly float MINIMUM_DISTANCE_FROM_WAYPOINT = 1f;

    /// <summary>
    /// This starts at 0, so the first leg heads for waypoint 0.
    /// </summary>
    private int _nextWaypointIndex;
    private Vector3[] _currentWaypoints;
    private bool _isWalking = true;

    // This must be called always from the class that spawns enemies
    public void SetSpecs(PatrolMode patrolMode, Vector3[] waypoints, float speed)
    {
        _patrolMode = patrolMode;

        _waypointsLinear = new Vector3[waypoints.Length];
        // The passed array is kept as is; Start copies it before the local mode's offset, so the
        // caller's array is left unchanged.
        _waypointsLinear = waypoints;

        MovementSpeed = speed;
    }

    /*********************************************************************/

    public override void ApplyFixedUpdateMovement()
    {
        // The 1-unit radius must exceed the distance the ship covers in one step, or a waypoint
        // can be passed without registering.
        if (Vector3.Distance(transform.position, _currentWaypoints[_nextWaypointIndex]) <= MINIMUM_DISTANCE_FROM_WAYPOINT)
        {
            IncreaseNextWaypointIndex();

            CustomTargetToLookAt = _currentWaypoints[_nextWaypointIndex];

            // The _isWalking check keeps a second pause from starting while one is running.
            if (_isWalking) StartCoroutine(FreezeWalkingForTime());
        }

        // While paused, the velocity is zeroed each step, leaving only the external forces that
        // Movement_Base adds afterwards.
        if (_isWalking)
            Walk();
        else
            ShipOwnerRef.RigidBodyRef.velocity = Vector3.zero;
    }

    protected override void CustomLookAt()
    {
        Vector3 dir = (_currentWaypoints[_nextWaypointIndex] - transform.position).normalized;
        // The turn is skipped when standing on the waypoint, since a zero vector gives no look
        // rotation.
        if (dir != Vector3.zero)
        {
            Quaternion newRot = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.Lerp(transform.rotation, newRot, _rotationalSpeedAtWaypoint * Time.fixedDeltaTime);
        }
    }

    /*********************************************************************/

    protected override void Start()
    {
        base.Start();

        // Decide waypoints collection

        switch (_patrolMode)
        {
            case PatrolMode.localLinear:
                _currentWaypoints = new Vector3[_waypointsLinear.Length];
                // A copy, so the offset below leaves the serialized (or spawner's) array unchanged.
                _waypointsLinear.CopyTo(_currentWaypoints, 0);
                OffsetWaypointsToLocalPos();
                break;
            case PatrolMode.globalLinear:
                _currentWaypoints = new Vector3[_waypointsLinear.Length];
                _currentWaypoints = _waypointsLinear;
                break;
            case PatrolMode.globalCurved:
                PathCreator pathCreator = GetComponent<PathCreator>();
                _currentWaypoints = new Vector3[pathCreator.path.localPoints.Length];
                _currentWaypoints = pathCreator.path.localPoints;
                OffsetWaypointsToLocalPos();
                break;
            default:
                break;
        }

        // Give them a look at
        CustomTargetToLookAt = _currentWaypoints[1];
        // Reading index 1 above requires at least two waypoints; the ship snaps to face it instead
        // of turning.
        this.transform.LookAt(CustomTargetToLookAt);
    }

    private void OffsetWaypointsToLocalPos()
    {
        for (int i = 0; i < _currentWaypoints.Length; i++)
        {
            _currentWaypoints[i] += transform.position;
        }
    }

    // Loop logic
    private void IncreaseNextWaypointIndex()
    {
        _nextWaypointIndex++;
        // The index wraps to form the loop, e.g. with 3 waypoints it goes from 2 back to 0.
        _nextWaypointIndex %= _currentWaypoints.Length;
    }

    IEnumerator FreezeWalkingForTime()
    {
        _isWalking = false;

        // With a zero wait there is no yield, so walking resumes within the same call and no pause
        // happens.
        if (_waitingTimeOnWaypoint != 0)
            yield return new WaitForSeconds(_waitingTimeOnWaypoint);

        _isWalking = true;
    }

    private void Walk()
    {
        Vector3 dir = (_currentWaypoints[_nextWaypointIndex] - transform.position).normalized;
        ShipOwnerRef.RigidBodyRef.velocity = dir * MovementSpeed * CursedSpeedMultiplier;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
