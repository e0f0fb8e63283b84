/*
 * Moves an enemy ship in straight legs on the XZ plane, with the grid turned about Y by
 * _gridAngle. After each leg it turns 90 degrees toward whichever perpendicular leg ends nearest
 * the player ship. ApplyFixedUpdateMovement starts one coroutine per leg, which sets the velocity
 * each physics step and sums the distance moved. Past a threshold it picks the next direction
 * once, and CustomLookAt turns toward it while the leg finishes. Start must run first to set the
 * initial direction.
 */
using System.Collections;
using UnityEngine;

// The enemy moves in a grid fashion. Basically building lego blocks of blocks (of blocks)
// lookat should be = playership because the rotation is controlled programatically.
public class GridWalker : Movement_Base
{
    /// <summary>
    /// DecideNewDirection casts 0 to 3 into these members, so their order decides which direction
    /// wins a tie.
    /// </summary>
    enum Direction
    {
        left,
        right,
        up,
        down,
    }
    [Header("GridWalker Specs")]
    [SerializeField] private float _distanceToTravelBeforeChangingDirection = 6f;
    /// <summary>
    /// With the defaults 6 and 1, the next turn is chosen after 5 units of a leg.
    /// </summary>
    [SerializeField] private float _distanceToStartRotatingTowardsNewDirection = 1f;
    [SerializeField] private float _rotationalSpeed = 3f;

    [Header("Rotations")]
    [SerializeField] private float _gridAngle = 0f;
    private bool _isTravellingForDistance = false;
    private float _distanceTravelled = 0;
    private bool _canUpdateTarget = false;
    private float _distanceTravelledToStartRotation = 0;
    private (Direction, Vector3) _currentDirection = (Direction.left, Vector3.zero);

    private void OnValidate()
    {
        // This only logs; an equal or larger value makes the turn get chosen as soon as a leg
        // begins.
        if (_distanceToStartRotatingTowardsNewDirection >= _distanceToTravelBeforeChangingDirection)
        {
            Debug.Log("The distance for starting to rotate should lower than the travelling distance to change direction");
        }
    }

    protected override void Start()
    {
        base.Start();
        // The towards player direction should be the one of the two possible grid axeis and only the one that provided smallest distance
        // to player ship.
        Vector3 playerShipPos = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;

        // DecideNewDirection reads _currentDirection, so it is set to a trial leg: from left the
        // candidates are up and down, and from up they are left and right, which covers all four.
        _currentDirection = (Direction.left, transform.position + GetDirectionVector(Direction.left) * _distanceToTravelBeforeChangingDirection);
        (Direction, Vector3) bestTurnFromLeft = DecideNewDirection();
        float distanceFromBestCurrentDirectionToPlayerShip = Vector3.Distance(bestTurnFromLeft.Item2, playerShipPos);
        // Second direction check
        _currentDirection = (Direction.up, transform.position + GetDirectionVector(Direction.up) * _distanceToTravelBeforeChangingDirection);
        (Direction, Vector3) bestTurnFromUp = DecideNewDirection();
        if (Vector3.Distance(bestTurnFromUp.Item2, playerShipPos) < distanceFromBestCurrentDirectionToPlayerShip)
        {
            _currentDirection = bestTurnFromUp;
        }
        else
        {
            _currentDirection = bestTurnFromLeft;
        }

        CustomTargetToLookAt = _currentDirection.Item2;
        _distanceTravelledToStartRotation = _distanceToTravelBeforeChangingDirection - _distanceToStartRotatingTowardsNewDirection;
    }

    public override void ApplyFixedUpdateMovement()
    {
        // The coroutine clears this flag at a leg's end, so the next leg starts with the direction
        // chosen during the last one.
        if (!_isTravellingForDistance)
        {
            _canUpdateTarget = true;
            _distanceTravelled = 0f;
            StartCoroutine(TravelForDistanceTowardsDirection(_currentDirection.Item1));
        }

        // This fires once per leg; the running coroutine keeps the old direction, so the ship
        // moves on until the leg length while CustomLookAt already turns.
        if (_distanceTravelled > _distanceTravelledToStartRotation && _canUpdateTarget)
        {
            _canUpdateTarget = false;
            _currentDirection = DecideNewDirection();
            CustomTargetToLookAt = _currentDirection.Item2;
        }
    }

    // The method overriden should be different for every movement script that overrides the main one.
    protected override void CustomLookAt()
    {
        // Rotation follows the grid direction turned by _gridAngle, not CustomTargetToLookAt.
        Quaternion newRot = Quaternion.LookRotation(Quaternion.AngleAxis(_gridAngle, Vector3.up) * GetDirectionVector(_currentDirection.Item1));
        // Lerp covers a fixed share of the remaining angle per step, e.g. 3 * 0.02 = 0.06 with a
        // 0.02 s step, so turns ease out.
        transform.rotation = Quaternion.Lerp(transform.rotation, newRot, _rotationalSpeed * Time.fixedDeltaTime);
    }

    private (Direction, Vector3) DecideNewDirection()
    {
        // The new direction should be the one that provides the shortest path towards player ship. 
        Vector3 playerShipPos = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position;
        float bestDistanceToPlayerShip = float.MaxValue;
        var returnVal = (Direction.left, Vector3.zero);
        for (int i = 0; i < 4; i++)
        {
            Direction dir = (Direction)i;
            // _gridAngle rotates every vector alike, so testing unrotated vectors for 0 and 180
            // degrees still leaves exactly the two perpendicular directions.
            float angle = Vector3.Angle(GetDirectionVector(_currentDirection.Item1), GetDirectionVector(dir));
            bool notEqualToCurrentDir = angle != 0;
            bool notOpposite = angle != 180;
            if (notEqualToCurrentDir && notOpposite)
            {
                // The end point is projected from where the ship is now, which mid-leg is where
                // the decision is made.
                Vector3 legEndPos = Quaternion.AngleAxis(_gridAngle, Vector3.up) * GetDirectionVector(dir) * _distanceToTravelBeforeChangingDirection + transform.position;
                float distanceFromPlayerShip = Vector3.Distance(legEndPos, playerShipPos);
                if (distanceFromPlayerShip < bestDistanceToPlayerShip)
                {
                    bestDistanceToPlayerShip = distanceFromPlayerShip;
                    returnVal.Item1 = dir;
                    returnVal.Item2 = legEndPos;
                }
            }
        }
        return returnVal;
    }

    IEnumerator TravelForDistanceTowardsDirection(Direction dir)
    {
        _isTravellingForDistance = true;
        Vector3 direction = GetDirectionVector(dir);
        direction = Quaternion.AngleAxis(_gridAngle, Vector3.up) * direction;
        while (_distanceTravelled < _distanceToTravelBeforeChangingDirection)
        {
            ShipOwnerRef.RigidBodyRef.velocity = direction * MovementSpeed * CursedSpeedMultiplier;
            Vector3 previousPos = this.transform.position;
            yield return new WaitForFixedUpdate();
            // This counts the distance actually moved, so anything slowing the ship lengthens the
            // leg in time, not in counted units.
            _distanceTravelled += Vector3.Distance(previousPos, this.transform.position);
        }
        _isTravellingForDistance = false;
    }

    private Vector3 GetDirectionVector(Direction dir)
    {
        switch (dir)
        {
            case Direction.left:
                return Vector3.left;
            case Direction.right:
                return Vector3.right;
            case Direction.up:
                return Vector3.forward;
            case Direction.down:
                return Vector3.back;
            default:
                Debug.LogError("Failed");
                return Vector3.zero;
        }
    }
}
