/*
 * Fires bursts of ECS projectiles at an enemy offered by the ship's auto-aim system, for as long
 * as the player ship has health. Initialize starts one MainOperation coroutine. It fires a first
 * burst right away, then loops. Each burst comes from ShootingOperation, which runs BurstShooting,
 * applies any level change that arrived mid-burst, then waits out the cooldown. The _isShooting
 * flag is shared by BurstShooting, PlaySfx and OnUpgradedToLevel, and decides whether an upgrade
 * applies at once or waits until the burst ends.
 */
using System.Collections;
using Unity.Entities;
using UnityEngine;

public class ProximityBlaster : ShipUpgrades
  {
    /// <summary>
    /// _baseCooldown is the delay between bursts at level 1. Upgrade writes scaled copies into
    /// _currentCooldown, so this value stays the base of every level's formula.
    /// </summary>
    [Header("Proximity Blaster Specs")]
    [SerializeField] float _baseCooldown;

    /// <summary>
    /// _evoNumOfProjectiles is applied only on reaching MaxUpgrades, where it replaces
    /// _numberOfProjectilesToShoot.
    /// </summary>
    [Space(10), Header("Evo Specs")]
    [SerializeField] int _evoNumOfProjectiles;

    /// <summary>
    /// _mutationPrefab works as a marker: ShootProjectile compares _currentProjectilePrefab with it
    /// to choose the mutated ECS prefab.
    /// </summary>
    [Header("Mutation Specs")]
    [SerializeField] GameObject _mutationPrefab;

    [Space(10), Header("Basic Functionality Specs")]
    [SerializeField] float _detectionRadius;
    [SerializeField] int _numberOfProjectilesToShoot;
    [SerializeField] float _projectileSpeed;
    /// <summary>
    /// Maximum degrees each shot may turn either way around the up axis.
    /// </summary>
    [SerializeField] float _burstAngle;
    /// <summary>
    /// Distance along the shot direction, from the ship's position, where projectiles spawn.
    /// </summary>
    [SerializeField] float _launchRadius;
    /// <summary>
    /// Seconds between shots inside one burst.
    /// </summary>
    [SerializeField] float _firerate; 
    [SerializeField] GameObject _projectilePrefab;

    [Space(10), Header("Upgrading Percentages")]
    [SerializeField] float _decreasePercentage_Cooldown = 0.05f;

    [Header("Audio")]
    [SerializeField] SoundFXEngineAudioClipData _shoot;

    [Space(10), Header("For Debugging")]
    [SerializeField] float _currentCooldown;

    AutoAimTargetingSystem _targetingSystem;
    bool _isShooting;
    /// <summary>
    /// Set when a level change arrives during a burst; ShootingOperation applies it once the burst
    /// ends.
    /// </summary>
    bool _hasUpgradedDuringShooting;
    GameObject _currentProjectilePrefab;
    public override void Initialize()
    {
        base.Initialize();

        _currentCooldown = _baseCooldown;
        _currentProjectilePrefab = _projectilePrefab;

        _targetingSystem = PlayerShipRef.GetComponent<AutoAimTargetingSystem>();
        StartCoroutine(MainOperation());
    }
    public override void Mutate()
    {
       base.Mutate();
        // Takes effect on the next ShootProjectile call without restarting any coroutine.
        _currentProjectilePrefab = _mutationPrefab;
    }
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        // Restarting mid-burst would cut the burst short and leave _isShooting true, so the change
        // is only flagged; base already stored the level in UpgradeLevel for the deferred apply.
        if (_isShooting)
        {
            _hasUpgradedDuringShooting = true;
            return;
        }

        // StopAllCoroutines also ends any cooldown wait, and the restarted MainOperation fires an
        // immediate burst before resuming its loop.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());
    }
    void Upgrade(int newLevel)
    {
        // At the max level only the burst size changes; _currentCooldown keeps the previous
        // level's value.
        if (newLevel == MaxUpgrades)
        {
            _numberOfProjectilesToShoot = _evoNumOfProjectiles;
            return;
        }

        // Example: base 2 s, 0.05, level 3 gives 2 * (1 - 0.1) = 1.8 s; level 1 gives the base
        // cooldown.
        _currentCooldown = _baseCooldown * (1 - _decreasePercentage_Cooldown * (newLevel - 1));
    }
    public override float[] GetNumbersForDetailsDescription()
    {
        // Percentage for the details text, e.g. 0.05 becomes 5.
        return new float[] { _decreasePercentage_Cooldown * 100 };
    }
    IEnumerator MainOperation()
    {
        Target target = _targetingSystem.GetAvailableTarget(targetEnemiesOnly: true);

        // With no target, the first burst still fires in a random direction instead of waiting.
        if (target == null)
        {
            // Integer Random.Range excludes its upper bound, so x and y are each -1 or 0; when
            // both are 0 the vector falls back to Vector3.right.
            var x = Random.Range(-1, 1);
            var y = Random.Range(-1, 1);

            var randomV3 = new Vector3(x, 0, y);
            if (randomV3 == Vector3.zero)
            {
                randomV3 = Vector3.right;
            }

            yield return ShootingOperation(randomV3);
        }   
        else
        {
            var direction = (target.GetTargetPosition() - transform.position).normalized;
            yield return ShootingOperation(direction);
        }

        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        // Polls once per frame while no target is in range; each burst and its cooldown run inside
        // ShootingOperation before the next poll.
        while (playerHealth.CurrentHealth > 0)
        {
            target = _targetingSystem.GetAvailableTarget(targetEnemiesOnly: true);
            if(target == null)
            {
                yield return null;
            }
            else if (Vector3.Distance(target.GetTargetPosition(), transform.position) > _detectionRadius)
            {
                // Clears the out-of-range target's IsTargeted flag, then waits a frame.
                target.IsTargeted = false;
                yield return null;
            }
            else if (Vector3.Distance(target.GetTargetPosition(), transform.position) <= _detectionRadius)
            {
                // Inside the detection radius: fire toward the target's current position.
                var direction = (target.GetTargetPosition() - transform.position).normalized;
                yield return ShootingOperation(direction);              
            }
        }
    }
    IEnumerator ShootingOperation(Vector3 direction)
    {
        // Waits for the whole burst before applying a deferred upgrade, so a new level never
        // changes a burst already in flight.
        yield return StartCoroutine(BurstShooting(direction));

        if(_hasUpgradedDuringShooting)
        {
            Upgrade(UpgradeLevel);
            _hasUpgradedDuringShooting = false;
        }

        // The cooldown read here already reflects a deferred upgrade applied just above.
        yield return new WaitForSeconds(_currentCooldown);
    }
    IEnumerator PlaySfx()
    {
        // Plays the shoot clip once per frame for the length of the burst.
        while (_isShooting)
        {
            _shoot.Play();
            yield return null;
        }
    }
    IEnumerator BurstShooting(Vector3 direction)
    {
        _isShooting = true;
        StartCoroutine(PlaySfx());

        YieldInstruction firerate = new WaitForSeconds(_firerate);
        for (int i = 0; i < _numberOfProjectilesToShoot; i++)
        {
            // The cast truncates toward zero, giving whole degrees. Each turn is applied to the
            // previous shot's direction, so the spread accumulates across the burst rather than
            // centring on the original aim.
            var randomAngle = (int)Random.Range(-_burstAngle, _burstAngle);
            direction = Quaternion.AngleAxis(randomAngle, Vector3.up) * direction;

            ShootProjectile(direction); 
            yield return firerate;
        }

        _isShooting = false;
    }
    void ShootProjectile(Vector3 direction)
    {
        // Example: launch radius 1.5 and direction (1, 0, 0) spawn the projectile 1.5 units along
        // +x, facing along the shot.
        var offset = _launchRadius * direction;
        var rot = Quaternion.LookRotation(offset);


        // The spawned prefab comes from the ECS prefab library; the GameObject fields only choose
        // between the normal and mutated entries.
        var prefab = ECSManagerRef.PrefabLibrarySingletonData.ProximityBlasterProjectile;
        if(_currentProjectilePrefab == _mutationPrefab)
        {
            prefab = ECSManagerRef.PrefabLibrarySingletonData.ProximityBlasterProjectileMutation;
        }

        var entity = ECSManagerRef.Spawn(prefab, transform.position + offset, rot);
        // Velocity is scaled by the global game-speed multiplier read at spawn time.
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.SetVelocity(entity, direction * _projectileSpeed * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier);
    }
  }
