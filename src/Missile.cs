/*
 * A homing missile with health. Start checks that it has a target, either a transform or a live
 * ECS entity, and destroys itself if neither is usable. It then records the target position and
 * tweens its rotation and movement speed up to their maxima. Each Update steers toward the last
 * known target position; within _distanceFromTargetToExplode it deals radius damage to ECS enemies
 * and damages itself. Die sets _isDying, which halts steering and blocks further damage, then
 * delays destruction so the explosion VFX or trail can finish.
 */
using DG.Tweening;
using UnityEngine;

public class Missile : HealthSystem
{
    [System.Serializable]
    public class TargetData
    {
        /// <summary>
        /// Each constructor fills only one target field; the other keeps its default, null or
        /// Entity.Null.
        /// </summary>
        public Unity.Entities.Entity CurrentTargetECS;
        public Transform CurrentTarget;

        // VFX related
        public bool HasExplosionVFX;
        public float ExplosionRadius;

        public TargetData(Transform currentTarget, bool hasExplosionVFX, float explosionRadius)
        {
            CurrentTarget = currentTarget;
            HasExplosionVFX = hasExplosionVFX;
            ExplosionRadius = explosionRadius;
        }

        public TargetData(Unity.Entities.Entity currentTarget, bool hasExplosionVFX, float explosionRadius)
        {
            CurrentTargetECS = currentTarget;
            HasExplosionVFX = hasExplosionVFX;
            ExplosionRadius = explosionRadius;
        }
    }

    [SerializeField] private DamageInfo _damageToEnemy = new(1 , true, WeaponId.AlliedShip);
    /// <summary>
    /// Explode applies this once per call; Die follows only if it brings CurrentHealth to zero or
    /// below.
    /// </summary>
    private DamageInfo _killSelf = new(1, false, "KillSelf");

    public TargetData Specs;
    public bool IsMutated = false;
    
    [SerializeField] private float _maxRotationSpeed;
    [SerializeField] private float _maxMovementSpeed;
    [SerializeField] private float _distanceFromTargetToExplode;

    [SerializeField] private float _accelerateDuration_Rotation;
    [SerializeField] private float _accelerateDuration_Speed;

    [SerializeField] private MeshRenderer _mesh;
    [SerializeField] private PoolingManager.PoolId _defaultExplosionVfxId;
    [SerializeField] private Gradient _mutated;

    [Header("For Debugging")]
    [SerializeField] private float _currentSpeed;
    [SerializeField] private float _currentRotationSpeed;

    private Vector3 _lastKnownPosOfTarget;

    private bool _isDying = false;
    
    void Start()
    {
        // A transform target is accepted as is; otherwise the missile needs an entity that still
        // exists as an enemy ship.
        if (Specs.CurrentTarget == null)
        {
            if (Specs.CurrentTargetECS == Unity.Entities.Entity.Null ||
                !SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.EnemyShipExists(Specs.CurrentTargetECS))
            {
                Destroy(gameObject);
                return;
            }
        }

        if (IsMutated)
        {
            GetComponent<TrailRenderer>().colorGradient = _mutated;
            Helpers.SetColor(_mesh, SingletonMonoBehaviour<PlayerShip>.Instance.PrimaryMutatedColor, SingletonMonoBehaviour<PlayerShip>.Instance.EmmissiveMutatedColor);
        }

        // An ECS target, when set, takes precedence over a transform target for the starting
        // position.
        if (Specs.CurrentTargetECS != Unity.Entities.Entity.Null)
        {
            _lastKnownPosOfTarget =
                SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.EntityManager
                    .GetComponentData<Unity.Transforms.LocalToWorld>(Specs.CurrentTargetECS).Position;
        }
        else
        {
            _lastKnownPosOfTarget = Specs.CurrentTarget.position;
        }
        
        // Tweens from the current value up to the maximum; InQuad keeps the turn rate low at first
        // and raises it late.
        DOTween.To
        (() =>
        {
            return _currentRotationSpeed;
        },
        (value) =>
        {
            _currentRotationSpeed = value;
        },
            _maxRotationSpeed, _accelerateDuration_Rotation
        ).SetEase(Ease.InQuad);

        // Same curve for speed, so the missile starts slow and reaches _maxMovementSpeed after
        // _accelerateDuration_Speed.
        DOTween.To
        (() =>
        {
            return _currentSpeed;
        },
        (value) =>
        {
            _currentSpeed = value;
        },
            _maxMovementSpeed, _accelerateDuration_Speed
        ).SetEase(Ease.InQuad);
    }

    public override void TakeDamage(DamageInfo dmgInfo)
    {
        // A dying missile has already exploded and scheduled its destruction.
        if (_isDying) return;
        CurrentHealth -= dmgInfo.DamageAmount;
        if (CurrentHealth <= 0)
        {
            Die(dmgInfo);
        }
    }

    public override void Die(DamageInfo dmgInfo)
    {
        // Set first so Update stops moving the missile from the next frame.
        _isDying = true;
        _mesh.enabled = false;

        if (Specs.HasExplosionVFX)
        {
            PoolingManager.PoolId vfx = _defaultExplosionVfxId;
            Vector3 explosionSize = Vector3.one * Specs.ExplosionRadius * 2;

            if (IsMutated)
            {
                // A mutated missile always uses the green explosion, whatever
                // _defaultExplosionVfxId holds.
                vfx = PoolingManager.PoolId.Explosion_Pro_Green;
            }

            SingletonMonoBehaviour<PoolingManager>.Instance.Play(vfx, transform.position, Quaternion.identity, explosionSize);
            // With VFX the object lives 3 more seconds; otherwise it lives as long as its trail
            // takes to fade.
            Destroy(gameObject, 3);
        }
        else
        {
            Destroy(gameObject, GetComponent<TrailRenderer>().time);
        }
    }


    void Update()
    {
        if (_isDying) return;

        if (Specs.CurrentTarget != null)
        {
            _lastKnownPosOfTarget = Specs.CurrentTarget.position;
        }

        // Assigned after the transform read, so a live ECS target wins; once the entity is gone,
        // the missile keeps flying to where it was last seen.
        if (Specs.CurrentTargetECS != Unity.Entities.Entity.Null &&
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.EnemyShipExists(Specs.CurrentTargetECS))
        {
            _lastKnownPosOfTarget =
                SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.EntityManager
                    .GetComponentData<Unity.Transforms.LocalTransform>(Specs.CurrentTargetECS).Position;
        }
        
        Vector3 targetDirection = (_lastKnownPosOfTarget - transform.position).normalized;

        // The rotation speed is the maximum turn in radians per frame, not scaled by deltaTime.
        // Example: 0.05 at 60 frames per second turns at most 3 radians per second.
        Vector3 newMoveDirection = Vector3.RotateTowards(transform.forward, targetDirection, _currentRotationSpeed, 0);
        transform.rotation = Quaternion.LookRotation(newMoveDirection);
        transform.Translate(newMoveDirection * _currentSpeed * Time.deltaTime, Space.World);

        // Distance is measured to the last known position, so a missile whose target vanished
        // explodes where the target was.
        if (Vector3.Distance(_lastKnownPosOfTarget, transform.position) < _distanceFromTargetToExplode)
        {
            Explode();
        }
    }

    void Explode()
    {
        // Deals 1 damage to every enemy ship within Specs.ExplosionRadius, reusing the drop-loot
        // flag and weapon id of _damageToEnemy.
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(transform.position, Specs.ExplosionRadius, 1, _damageToEnemy.DropLoot, _damageToEnemy.WeaponId);
        TakeDamage(_killSelf);
    }
}
