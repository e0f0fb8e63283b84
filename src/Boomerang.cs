/*
 * Drives a thrown projectile through a one-way sequence of states. It starts at the player ship
 * and flies in a fixed direction, toward an auto-aim target or a random XZ heading. It then eases
 * its speed to zero, pauses, homes back to the player with rising speed, shrinks over the last
 * stretch and destroys itself. ControlStates is the coroutine that advances _currentState over
 * time, while Update reads that state every frame to choose a direction and move. Hits come from
 * an ECS entity created in Start, which follows _scaler each frame; the GameObject's own Rigidbody
 * and listed colliders are removed.
 */
using System.Collections;
using DG.Tweening;
using Unity.Transforms;
using UnityEngine;

public class Boomerang : MonoBehaviour
{
    /// <summary>
    /// States only ever advance in declaration order, and only ControlStates assigns them; Update
    /// and the two public queries just read them.
    /// </summary>
    private enum State
    {
        MovingAway = 0,
        Returning,
        CloseEnough,
        HasReturned,
    }

    [System.Serializable]
    public struct Data
    {
        /// <summary>
        /// Uniform scale reached by the scale-up tween, and also the scale at the CloseEnough
        /// distance when shrinking on return.
        /// </summary>
        public float Size;

        /// <summary>
        /// Changed at runtime: tweened down to zero before the return, then raised by Acceleration
        /// every returning frame, with no upper cap.
        /// </summary>
        public float MovementSpeed;

        [Space(5)]
        public float MovingAwayDuration;

        public float ScaleUpDuration;

        public float DecelerationDuration;

        public float PauseBeforeReturnDuration;

        public Ease DecelerationEase;

        [Space(5)]
        public float Acceleration;

        /// <summary>
        /// Must be larger than ReturnedThreshold, because ControlStates divides by their
        /// difference.
        /// </summary>
        public float CloseEnoughThreshold;

        public float ReturnedThreshold;

        [Space(5)]
        public float LocalRotationSpeed;

        public bool ApplyMutationColor;
    }

    public Data Specs;

    [Header("Cached Refs")]
    [SerializeField] private Transform _center;
    [SerializeField] private Transform _scaler;
    [SerializeField] private Transform[] _scalers;
    [SerializeField] private Collider[] _colliders;

    [Header("For Debugging")]
    [SerializeField] private State _currentState;
    [SerializeField] private float _currentSize;


    private AutoAimTargetingSystem _targetingSystem;

    /// <summary>
    /// Fixed once, one frame after start, and used by Update for the whole outward flight.
    /// </summary>
    private Vector3 _targetDirection;

    public bool HasReturnedToPlayer()
    {
        return _currentState == State.HasReturned;
    }

    public bool IsReturningToPlayer()
    {
        // True in both homing states, including the final shrinking stretch.
        return _currentState == State.Returning || _currentState == State.CloseEnough;
    }

    /// <summary>
    /// Shared by the ECS trigger path and the collider trigger path.
    /// </summary>
    DamageInfo _damageInfo = new(1, true, WeaponId.Boomerang);
    private ECSManualEntity ManualEntityRef;
    private void Start()
    {
        ManualEntityRef = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.BoomerangProjectile);
        // The entity takes the scaler's transform before the trigger event is bound, so it starts
        // at the right place.
        ManualEntityRef.SetTransformToEntity(_scaler);
        
        
        var bridge = ManualEntityRef.Bind(gameObject);
        bridge.OnTriggerEnter += OnTriggerEnterECS;
        
        // Physics components are removed, so contact with enemies is reported through the bound
        // ECS trigger event.
        Destroy(GetComponent<Rigidbody>());

        for (int i = 0; i < _colliders.Length; i++)
        {
            Destroy(_colliders[i]);
        }

        _currentSize = Specs.Size;
        _targetingSystem = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<AutoAimTargetingSystem>();

        if (Specs.ApplyMutationColor)
        {
            var renderers = GetComponentsInChildren<MeshRenderer>();
            Helpers.SetColor(renderers, SingletonMonoBehaviour<PlayerShip>.Instance.PrimaryMutatedColor, SingletonMonoBehaviour<PlayerShip>.Instance.EmmissiveMutatedColor);
        }

        StartCoroutine(ControlStates());
    }

    IEnumerator ControlStates()
    {
        _currentState = State.MovingAway;
        // The direction below is measured from this player position, one frame later.
        transform.position = SingletonMonoBehaviour<PlayerShip>.Instance.transform.position;
        yield return null;

        _targetDirection = (GetTargetPosition() - transform.position).normalized;

        // Scale-up runs as a tween alongside the outward flight, not as a blocking step.
        Scaling_X(_currentSize, Specs.ScaleUpDuration);

        // Example: MovingAwayDuration 2 and DecelerationDuration 0.5 give 1.5 seconds of cruising
        // before the slowdown starts.
        yield return new WaitForSeconds(Specs.MovingAwayDuration - Specs.DecelerationDuration);

        // Decelerate smoothly
        DOTween.To
        (() => 
        { 
            return Specs.MovementSpeed;
        },
        (value) =>
        {
            Specs.MovementSpeed = value;
        },
            0f,
            Specs.DecelerationDuration
        ).SetEase(Specs.DecelerationEase);

        // The wait starts with the tween: with 0.5 and 0.3, speed reaches zero at 0.5 seconds and
        // stays there 0.3 seconds more.
        yield return new WaitForSeconds(Specs.DecelerationDuration + Specs.PauseBeforeReturnDuration);

        // From here Update steers toward the player's current position each frame, accelerating
        // from the speed left by the tween.
        _currentState = State.Returning;
        while (GetDistanceFromPlayer() > Specs.CloseEnoughThreshold)
        {
            yield return null;
        }

        _currentState = State.CloseEnough;

        // Reciprocal of the shrink band width. Example: thresholds 5 and 1 give 0.25; at distance
        // 3, t is (3 - 1) * 0.25 = 0.5, so size is half of Specs.Size.
        float scaleDownDistance = 1 / (Specs.CloseEnoughThreshold - Specs.ReturnedThreshold);
        while (GetDistanceFromPlayer() > Specs.ReturnedThreshold)
        {
            float distance = GetDistanceFromPlayer() - Specs.ReturnedThreshold;
            float size = Mathf.Lerp(0, Specs.Size, distance * scaleDownDistance);
            SetScale_X(size);

            yield return null;
        }
    
        // HasReturned stays visible for one frame before destruction, so HasReturnedToPlayer can
        // be seen returning true.
        _currentState = State.HasReturned;

        yield return null;
        Destroy(gameObject);
    }

    private void Update()
    {
        ManualEntityRef.SetTransformToEntity(_scaler);
        _center.Rotate(Vector3.up * Specs.LocalRotationSpeed * Time.deltaTime);

        // Stays zero in HasReturned, so the boomerang stops moving during its last frame.
        Vector3 moveDirection = Vector3.zero;
        if (_currentState == State.MovingAway)
        {
            moveDirection = _targetDirection;
        }
        else if (_currentState == State.Returning || _currentState == State.CloseEnough)
        {
            moveDirection = (SingletonMonoBehaviour<PlayerShip>.Instance.transform.position - transform.position).normalized;
            Specs.MovementSpeed += Specs.Acceleration * Time.deltaTime;
        }

        transform.Translate(moveDirection * Specs.MovementSpeed * Time.deltaTime, Space.World);

        // In the last stretch the player's velocity is added on top, so a moving ship does not
        // outrun the shrinking boomerang; without a player entity this extra step is skipped.
        if (_currentState == State.CloseEnough)
        {
            if (SingletonMonoBehaviour<PlayerShip>.Instance.ManualEntityRef == null)
                return;
            
            transform.Translate(SingletonMonoBehaviour<PlayerShip>.Instance.ManualEntityRef.GetVelocity() * Time.deltaTime, Space.World);
        }
    }

    private float GetDistanceFromPlayer()
    {
        return Vector3.Distance(transform.position, SingletonMonoBehaviour<PlayerShip>.Instance.transform.position);
    }

    private Vector3 GetTargetPosition()
    {
        Vector3 target = Vector3.zero;

        Target availableTarget = _targetingSystem.GetAvailableTarget(true);
        if (availableTarget != null)
        {
            target = availableTarget.GetTargetPosition();
        }
        else
        {
            // With no target it picks a random direction on the XZ plane: a point one unit from the
            // current position, which ControlStates subtracts again.
            target = transform.position + Quaternion.AngleAxis(Random.value * 360, Vector3.up) * Vector3.right;
        }

        return target;
    }

    /// <summary>
    /// Sets the same value on all three axes.
    /// </summary>
    private void SetScale_X(float scaleX)
    {
        _scaler.localScale = Vector3.one * scaleX;
    }

    private void Scaling_X(float scale, float duration)
    {
        // Tweens all three axes linearly toward the given value.
        _scaler.DOScale(scale, duration).SetEase(Ease.Linear);
    }

    private void OnTriggerEnterECS(Unity.Entities.Entity other)
    {
        // Only enemy ship entities take damage; every new trigger entry deals damage again.
        if (!ManualEntityRef.EnemyShipExists(other))
            return;
    
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToShip(other, _damageInfo);
    }

    private void OnTriggerEnter(Collider other)
    {
        EnemyShip enemy = other.GetComponentInParent<EnemyShip>();
        if (enemy != null)
        {
            enemy.TakeDamage(_damageInfo);
        }
    }

    private void OnDestroy()
    {
        // Cleared after destroying so the entity is released at most once.
        if (ManualEntityRef != null)
        {
            ManualEntityRef.Destroy();
            ManualEntityRef = null;
        }
    }
}
