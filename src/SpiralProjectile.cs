/*
 * Moves a projectile along a widening spiral around LastPosPlayer and deals damage through ECS
 * trigger entities instead of Unity physics. Start creates a main entity bound to this object,
 * removes the Rigidbody and collider, applies the mutated look and starts MainOperation, which
 * schedules the trail, the slowdown and destruction over Lifespan. Update places the object on the
 * spiral each frame and drops short-lived collider entities along its path, which ScaleAndDie
 * resizes by the trail's width curve and then removes. Every entity reports its hits to
 * OnTriggerEnterECS.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;

public class SpiralProjectile : MonoBehaviour
{
    public float TrailLifespan;
    public float Lifespan;
    public Vector3 LastPosPlayer;

    [SerializeField] private float _radiusSpeed;
    [SerializeField] private float _radiusAcceleration;
    private float _timeSpeed = 1;
    [SerializeField] private float _speed;
    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private TrailRenderer _trailRenderer;
    [SerializeField] private MeshRenderer _model;

    [Header("Mutation Specs")]
    public bool IsMutated;
    [SerializeField] private AnimationCurve _mutatedWidthCurve;
    [SerializeField] private float _mutatedSize;
    [SerializeField] private Gradient _mutatedGrad;

    private ECSManualEntity _manualEntityRef;

    DamageInfo _damageToEnemy = new DamageInfo(1, true, WeaponId.SpiralProjectile);

    private float _timePassed;
    private int _randomAngle;

    private float _distanceTraveled = 0;
    /// <summary>
    /// Spacing, in world units, between the collider entities dropped along the path.
    /// </summary>
    private const float MAX_DISTANCE_BETWEEN_COLLIDERS = 0.5f;

    private void Start()
    {
        _manualEntityRef = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Spiral);
        _manualEntityRef.SetTransformToEntity(transform);

        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;

        Destroy(GetComponent<Rigidbody>());
        Destroy(GetComponentInChildren<Collider>());

        //  Disable particle system collision
        var collisionModule = _particleSystem.collision;
        collisionModule.enabled = false; 

        if (IsMutated)
        {
            _trailRenderer.widthCurve = _mutatedWidthCurve;
            _trailRenderer.colorGradient = _mutatedGrad;

            Helpers.SetColor(_model, 
                          PlayerShip.Instance.PrimaryMutatedColor, PlayerShip.Instance.EmmissiveMutatedColor);

            var main = _particleSystem.main;
            main.startSize = _mutatedSize;
        }

        //  Set trail correctly.
        var mainModule = _particleSystem.main;
        mainModule.startLifetime = TrailLifespan * 0.9f;
        _trailRenderer.time = TrailLifespan;

        _trailRenderer.enabled = false;

        // An angle above 180 also reverses the spin direction in Update, so this one value picks
        // both the orientation and the direction.
        _randomAngle = Random.Range(0, 360);
        _mainOp = StartCoroutine(MainOperation());
    }

    private IEnumerator MainOperation()
    {
        // For a Lifespan of 10: the trail appears at 0.5 s, the ending starts at 8.5 s and lasts
        // 1.5 s, and the object is destroyed at 10 s plus TrailLifespan.
        yield return new WaitForSeconds(Lifespan * 0.05f);
        _trailRenderer.enabled = true;

        yield return new WaitForSeconds(Lifespan * 0.80f);

        var finishingDuration = Lifespan * 0.15f;
        EndingSpiral(finishingDuration);

        // Once speed and radius growth reach zero the object stops moving and no further colliders
        // spawn, so waiting TrailLifespan longer lets the last ScaleAndDie coroutines finish
        // before this object and its coroutines are gone.
        yield return new WaitForSeconds(finishingDuration + TrailLifespan);

        Destroy(gameObject);
    }

    /// <summary>
    /// Both tweens carry the instance ID, so Disable can kill them with DOTween.Kill before it
    /// starts a new ending; once _timeSpeed reaches zero, the spiral angle in Update stops
    /// advancing.
    /// </summary>
    private void EndingSpiral(float finishingDuration)
    {
        StartCoroutine(Helpers.ChangingColor(_model, Color.black, finishingDuration, 
                                             () => _model.enabled = false));

        //  Slow down the spiral.
        DOTween.To(() => _timeSpeed,
                   (x) => _timeSpeed = x,
                   0, finishingDuration)
               .SetEase(Ease.Linear)
               .SetId(GetInstanceID());

        //  Stop the radius from growing.
        DOTween.To(() => _radiusAcceleration,
                   (x) => _radiusAcceleration = x,
                   0, finishingDuration)
               .SetEase(Ease.Linear)
               .SetId(GetInstanceID());
    }

    private Coroutine _mainOp;
    public void Disable()
    {
        // _mainOp is assigned in Start, so Disable must not run before Start.
        StopCoroutine(_mainOp);

        DOTween.Kill(GetInstanceID());

        _freezeMovement = true;
        _trailRenderer.time = VictoryManager.Instance.DisableUpgradeDuration;
        EndingSpiral(VictoryManager.Instance.DisableUpgradeDuration);
        // Replaces the stopped MainOperation's end: the ending, then the last trail colliders.
        Destroy(gameObject, VictoryManager.Instance.DisableUpgradeDuration + TrailLifespan);
    }

    private bool _freezeMovement = false;

    private void Update()
    {
        // The angle grows with _timePassed, which advances at the rate of _timeSpeed, so tweening
        // _timeSpeed to zero halts the spin.
        var angle = _speed * _timePassed;

        _radiusSpeed += _radiusAcceleration * Time.deltaTime;

        if (_randomAngle > 180)
        {
            angle *= -1;
        }
        
        // Archimedean spiral: the distance from the centre is _radiusSpeed times the angle in
        // radians. For _radiusSpeed 2 and an angle of 90, the point sits 2 × 1.571 ≈ 3.14 units
        // out along local z, before the random rotation and the LastPosPlayer offset are applied.
        float x = _radiusSpeed * Mathf.Deg2Rad * angle * Mathf.Cos(Mathf.Deg2Rad * angle);
        float z = _radiusSpeed * Mathf.Deg2Rad * angle * Mathf.Sin(Mathf.Deg2Rad * angle);
        var targetPos = new Vector3(x, 0, z);
        targetPos = Quaternion.AngleAxis(_randomAngle, Vector3.up) * targetPos;
        targetPos += LastPosPlayer;

        // Syncs the main entity to the position from before this frame's move.
        _manualEntityRef.SetTransformToEntity(transform);
        _distanceTraveled += Vector3.Distance(transform.position, targetPos);
        if (_distanceTraveled > MAX_DISTANCE_BETWEEN_COLLIDERS)
        {
            var rotation = transform.rotation;
            // For 1.3 units accumulated, two colliders spawn: one at targetPos and one at the
            // midpoint toward the old position; the reset below drops the remaining 0.3.
            var numberOfObjectsToSpawn = Mathf.FloorToInt(_distanceTraveled / MAX_DISTANCE_BETWEEN_COLLIDERS);
            for (int i = 0; i < numberOfObjectsToSpawn; i++)
            {
                var spawnPos = Vector3.Lerp(targetPos, transform.position, i / (float)numberOfObjectsToSpawn);
                SpawnECSCollider(spawnPos, rotation);
            }

            _distanceTraveled = 0;
        }

        transform.position = targetPos;
        transform.rotation = Quaternion.Euler(0, -angle + _randomAngle, 0);

        _timePassed += Time.deltaTime * _timeSpeed;
    }

    private void SpawnECSCollider(Vector3 pos, Quaternion rot)
    {
        var manualEntity = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Spiral);

        manualEntity.SetPositionRotation(pos, rot);

        manualEntity.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;
        
        StartCoroutine(ScaleAndDie(manualEntity));
    }

    private IEnumerator ScaleAndDie(ECSManualEntity manualEntity)
    {
        // Animation for "arrow" spiral trail
        var timePassed = 0f;
        var entityLifespan = TrailLifespan;
        // The colliders scale with the trail's width curve, so their size follows the taper of the
        // visible trail over the same TrailLifespan.
        var scaleCurve = _trailRenderer.widthCurve;

        while (timePassed < entityLifespan)
        {
            manualEntity.SetScale(scaleCurve.Evaluate(timePassed / TrailLifespan) * 1.5f);

            yield return null;

            timePassed += Time.deltaTime;
        }

        manualEntity.Destroy();
    }

    private void OnTriggerEnterECS(Entity other)
    {
        // Bound entities can touch anything, but only enemy ship entities take damage.
        if (!ECSManager.Instance.ECSManagerSystemRef.EnemyShipExists(other))
        {
            return;
        }

        ECSManager.Instance.ECSManagerSystemRef.DealDamageToShip(other, _damageToEnemy);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }
        
        var enemy = other.gameObject.GetComponentInParent<EnemyShip>();

        if (enemy != null)
        {
            enemy.TakeDamage(_damageToEnemy);
        }
    }

    private void OnParticleCollision(GameObject other)
    {
        var enemy = other.gameObject.GetComponentInParent<EnemyShip>();

        if (enemy != null)
        {
            enemy.TakeDamage(_damageToEnemy);
        }
    }

    private void OnDestroy()
    {
        // Destroys only the main entity; ScaleAndDie removes the collider entities.
        if (_manualEntityRef != null)
        {
            _manualEntityRef.Destroy();
            _manualEntityRef = null;
        }
    }
}
