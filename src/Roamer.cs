/*
 * Sends an enemy ship on timed straight legs toward random points on the arena floor. Each leg
 * runs in a coroutine that holds a fixed velocity toward its target for _totalTravellingTime
 * seconds. _rotationTimeBeforeEnd seconds before a leg ends, ApplyFixedUpdateMovement picks the
 * next point once, CustomLookAt starts turning toward it, and the following leg heads there. The
 * leg duration is drawn once in Start, so every leg lasts the same time.
 */
using System.Collections;
using UnityEngine;

// Same as GridWalker, but only one target is chosen in the game field.
// lookat should be = customTarget
public class Roamer : Movement_Base
{
    [Header("Roamer Specs")]
    [SerializeField] private float _maxTravellingDurationToChangeDirection = 30f;
    [SerializeField] private float _minTravellingDurationToChangeDirection = 20f;

    [Header("Rotation")]
    [SerializeField] private float _rotationTimeBeforeEnd = 3f;
    [SerializeField] private float _rotationalSpeed = 3f;

    private bool _canUpdateTarget = true;
    private float _totalTravellingTime;
    private float _timePassedWhileTravelling;
    private float _timeUntilStartToLookNewTarget;
    private bool _isTravelling;

    public override void ApplyFixedUpdateMovement()
    {
        if (!_isTravelling)
        {
            _canUpdateTarget = true;
            _timePassedWhileTravelling = 0f;
            // This passes the target chosen during the previous leg, or the one Start chose for
            // the first leg.
            StartCoroutine(TravelForDurationTowardsTarget(CustomTargetToLookAt));
        }

        if (_timePassedWhileTravelling > _timeUntilStartToLookNewTarget && _canUpdateTarget)
        {
            _canUpdateTarget = false;
            CustomTargetToLookAt = GetRandomPositionInsideArena();
        }
    }

    protected override void CustomLookAt()
    {
        Quaternion newRot = Quaternion.LookRotation((CustomTargetToLookAt - transform.position).normalized);
        transform.rotation = Quaternion.Lerp(transform.rotation, newRot, _rotationalSpeed * Time.fixedDeltaTime);
    }

    protected override void Start()
    {
        base.Start();

        // Move towards a random target inside the 3D arena in space
        _totalTravellingTime = UnityEngine.Random.Range(_minTravellingDurationToChangeDirection, _maxTravellingDurationToChangeDirection);
        // E.g. a 25 s leg with a 3 s lead starts looking for the next target at 22 s.
        _timeUntilStartToLookNewTarget = _totalTravellingTime - _rotationTimeBeforeEnd;
        CustomTargetToLookAt = GetRandomPositionInsideArena();
        transform.LookAt(CustomTargetToLookAt);
    }

    private Vector3 GetRandomPositionInsideArena()
    {
        // Rejection loop: it samples until the point lies farther from the ship than
        // _totalTravellingTime units.
        Vector3 randomPos = Vector3.zero;
        do
        {
            // x spans the grid's WorldSize.x and z spans its WorldSize.y, both centred on the
            // origin, at height 0.
            float xPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x / 2);
            float zPos = UnityEngine.Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y / 2);
            randomPos = new Vector3(xPos, 0, zPos);
        } while (Vector3.Distance(transform.position, randomPos) <= _totalTravellingTime);

        return randomPos;
    }

    IEnumerator TravelForDurationTowardsTarget(Vector3 targetPos)
    {
        _isTravelling = true;
        // The direction is fixed at the start of the leg, so a target change mid-leg only affects
        // rotation.
        Vector3 direction = (targetPos - this.transform.position).normalized;
        while (_timePassedWhileTravelling < _totalTravellingTime)
        {
            ShipOwnerRef.RigidBodyRef.velocity = direction * MovementSpeed * CursedSpeedMultiplier;
            _timePassedWhileTravelling += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        _isTravelling = false;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
