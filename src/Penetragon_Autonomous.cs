/*
 * Drives one Penetragon blade as a small state machine. While idle it circles a moving point
 * around the player until the auto-aim system offers a target. It then accelerates toward the
 * target and, once close, keeps going straight while slowing down. Below a speed threshold it
 * returns to idle. Every frame HandleStates sets the aim point and speeds, Move steers and
 * translates toward that point, and an ECS entity is kept on the collider transform to detect
 * hits.
 */
using DG.Tweening;
using NaughtyAttributes;
using Unity.Entities;
using UnityEngine;

public class Penetragon_Autonomous : MonoBehaviour
{
    [Header("Basic Functionality Specs")]
    [SerializeField] private float _maxRotationSpeed;
    [SerializeField] private float _maxMovementSpeed;
    [SerializeField] private GameObject _extension;
    [SerializeField] private Transform _collider;
    [SerializeField] private Transform _center;
    
    [Header("Moving to Target State")]
    [SerializeField] private float _acceleration;
    [SerializeField] private float _accelerationRot;
    
    [Header("Target Reached State")]
    [SerializeField] private float _distanceFromTargetToStartSearching;
    [SerializeField] private float _deceleration;
    [SerializeField] private float _decelerationRot;
    [SerializeField] private float _minimumSpeedToChangeState;
    
    [Header("Idle State")]
    [SerializeField] private float _dummyTargetRadiusFromPlayer;
    [SerializeField] private float _dummyTargetRotationSpeed;
    private Vector3 _dummyTargetRotated = Vector3.right;
    private Vector3 _dummyTargetCurrentPos = Vector3.zero;

    [Header("Audio")]
    [SerializeField] private AudioClip _appearing;


    [Header("For Debugging")]
    [SerializeField] private float _currentSpeed;
    [SerializeField] private float _currentRotationSpeed;
    [SerializeField] private State _currentState;
    /// <summary>
    /// The point Move steers toward: the target's position, a point ahead of the blade, or the
    /// circling point around the player.
    /// </summary>
    private Vector3 _lastKnownPosOfTarget;
    private Target _target;
    private AutoAimTargetingSystem _autoAimRef;
    private ECSManualEntity _manualEntityRef;
    
    private DamageInfo _damageToEnemyOnImpact = new DamageInfo(1, true, WeaponId.Penetragon);

    private void Start()
    {
        _autoAimRef = PlayerShip.Instance.GetComponent<AutoAimTargetingSystem>();
        _currentState = State.idle;
        // Spawns 2 units to the right of the player ship.
        transform.position = PlayerShip.Instance.transform.position + Vector3.right * 2;
        AudioManager.Instance.PlaySfx(_appearing);
        
        _manualEntityRef = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Penetragon);
        _manualEntityRef.SetTransformToEntity(_collider);
        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;
        
        Destroy(GetComponent<Rigidbody>());
        // The Rigidbody and the collider are removed; hits come through the ECS entity bound
        // above.
        Destroy(_collider.GetComponent<Collider>());
    }

    public void ChangeSize(float startSize, float newSize)
    {
        _center.localScale = Vector3.one * startSize;
        // Killing by target stops an earlier scale tween of this blade only, not the same tween
        // on the other blade.
        _center.DOKill();
        _center.DOScale(newSize, 1).SetId("ScaleUpPenetragon");
        // The hit area is resized at once rather than tweened, stretched to 2.4 times along local
        // y.
        _collider.localScale = new Vector3(1f, 2.4f, 1f) * newSize;
    }

    public void ActivateMutationExtension()
    {
        _extension.SetActive(true);
        var rendererArray = GetComponentsInChildren<MeshRenderer>();
        Helpers.SetColor(rendererArray, PlayerShip.Instance.PrimaryMutatedColor, PlayerShip.Instance.EmmissiveMutatedColor);

        // Mutation enlarges the current hit area by half and shifts it half a unit forward.
        _collider.localScale *= 1.5f;
        _collider.localPosition = Vector3.forward * 0.5f;
    }
    public void Disable()
    {
        // Speed eases to zero and the blade shrinks to nothing over the shared disable duration.
        DOTween.To(() => _currentSpeed, x => _currentSpeed = x, 0,
            VictoryManager.Instance.DisableUpgradeDuration);
        _center.DOScale(0, VictoryManager.Instance.DisableUpgradeDuration);
    }

    private void Update()
    {
        if (_manualEntityRef != null)
        {
            _manualEntityRef.SetTransformToEntity(_collider);
        }
        HandleStates();
        Move();
    }

    private void HandleStates()
    {
        if (_currentState == State.movingTowardsTarget)
        {
            // Accelerates until both linear and turning speed are at their caps.
            if (_currentSpeed < _maxMovementSpeed || _currentRotationSpeed < _maxRotationSpeed)
            {
                Accelerate();
            }

            if (Vector3.Distance(_lastKnownPosOfTarget, transform.position) < _distanceFromTargetToStartSearching)
            {
                _currentState = State.targetReached;
            }

        }

        if (_currentState == State.targetReached)
        {
            Decelerate();
            // The aim point is kept one unit ahead of the blade, so it keeps flying straight while
            // slowing down.
            _lastKnownPosOfTarget = transform.forward + transform.position;
            if (_currentSpeed < _minimumSpeedToChangeState)
            {
                // The target passed may still live; letting go of it lets the idle state seek
                // again.
                _currentState = State.idle;
                _target = null;
            }
        }

        if (_currentState == State.idle && _target == null)
        {
            _target = FindNewTarget();
            if (_target != null)
            {
                _currentState = State.movingTowardsTarget;
            }
            else
            {
                if (_currentSpeed < _maxMovementSpeed || _currentRotationSpeed < _maxRotationSpeed)
                {
                    Accelerate();
                }
                // With no target, the blade chases a point circling the player.
                DummyTargetMovement();
            }
        }
    }

    private void Move()
    {
        // Once the target's entity is gone, the target is dropped and the blade keeps heading to
        // the last position it recorded.
        if (_target != null && ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(_target.EntityRef))
        {
            _lastKnownPosOfTarget = _target.GetTargetPosition();
        }
        else
        {
            _target = null;
        }
        Vector3 vectorToTarget = (_lastKnownPosOfTarget - transform.position).normalized;
        var currentRotationVector = transform.forward;
        // The heading moves toward the target direction by up to _currentRotationSpeed per second
        // as a vector distance, not as an angle.
        currentRotationVector = Vector3.MoveTowards(currentRotationVector, vectorToTarget, _currentRotationSpeed * Time.deltaTime);
        
        // When the heading is nearly opposite the target, MoveTowards would pass close to the zero
        // vector. A 4° yaw forces a sideways turn instead.
        if (Vector3.Angle(currentRotationVector, vectorToTarget) > 178)
        {
            currentRotationVector = Quaternion.AngleAxis(4, Vector3.up) * currentRotationVector;
        }

        if (Vector3.Distance(transform.position,
                PlayerShip.Instance.transform.position) < 6)
        {
            // Within 6 units of the player ship the heading gets an extra 10° yaw each frame.
            currentRotationVector = Quaternion.AngleAxis(10, Vector3.up) * currentRotationVector;
        }
        
        transform.rotation = Quaternion.LookRotation(currentRotationVector);
        // Mid-turn the heading vector can be shorter than 1, so the blade moves slower while
        // turning sharply.
        transform.Translate(_currentSpeed * currentRotationVector * Time.deltaTime, Space.World);
    }
    

    private void DummyTargetMovement()
    {
        _dummyTargetRotated =
            Quaternion.AngleAxis(_dummyTargetRotationSpeed * Time.deltaTime, Vector3.up) * _dummyTargetRotated;
        _dummyTargetCurrentPos = _dummyTargetRotated * _dummyTargetRadiusFromPlayer +
                                 PlayerShip.Instance.transform.position;
        _lastKnownPosOfTarget = _dummyTargetCurrentPos;
    }

    private void Decelerate()
    {
        _currentSpeed -= _deceleration * Time.deltaTime;
        // Speeds are clamped to between zero and their maximum.
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0, _maxMovementSpeed);
        _currentRotationSpeed -= _decelerationRot * Time.deltaTime;
        _currentRotationSpeed = Mathf.Clamp(_currentRotationSpeed, 0, _maxRotationSpeed);
    }

    private void Accelerate()
    {
        _currentSpeed += _acceleration * Time.deltaTime;
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0, _maxMovementSpeed);
        _currentRotationSpeed += _accelerationRot * Time.deltaTime;
        _currentRotationSpeed = Mathf.Clamp(_currentRotationSpeed, 0, _maxRotationSpeed);
    }

    private Target FindNewTarget()
    {
        Target target = _autoAimRef.GetAvailableTarget(true);
        if (target == null)
        {
            return null;
        }
        // The target's IsTargeted flag is cleared before it is returned.
        target.IsTargeted = false;
        return target;
    }

    private enum State
    {
        idle,
        movingTowardsTarget,
        targetReached
    }
    //ECS
    private void OnTriggerEnterECS(Entity other)
    {
        //In a case where the target that hit you is no longer valid, just do null checking.
        if (ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(other) == false)
        {
            // Entities that are not live enemy ships are ignored.
            return;
        }
        ECSManager.Instance.ECSManagerSystemRef.DealDamageToShip(other, _damageToEnemyOnImpact);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Handles hits from colliders that remain in the hierarchy, searching the hit collider's
        // parents for an EnemyShip.
        EnemyShip enemyShip = other.GetComponentInParent<EnemyShip>();
        if (enemyShip != null)
        {
            enemyShip.TakeDamage(_damageToEnemyOnImpact);
        }
    }
}
