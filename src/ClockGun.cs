/*
 * Fires rings of ECS projectiles outward from the ship in a coroutine loop while the player's
 * health is above zero, with a volley followed by the cooldown. A volley spawns the projectiles
 * one at a time around a circle, each one moving away from the ship, and plays the shoot sound
 * every frame while _isShooting is set. Upgrades that arrive mid-volley are deferred through
 * _hasUpgradedDuringShooting and applied after the volley; otherwise the loop restarts with the
 * new numbers. Mutation is detected by comparing the prefab field with the mutation projectile,
 * which switches the spawned entity and adds a following trail.
 */
using System.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class ClockGun : ShipUpgrades
{
    [Header("ClockGun Base Specs")]
    [SerializeField] private float _baseCooldown = 5f;

    [SerializeField] private float _spawnPositionOffset = 2f;
    [SerializeField] private float _projectileSpeed = 25f;
    
    [Header("Evo Specs")]
    [SerializeField] private int _evoNumberOfProjectiles;
    [SerializeField] private float _evoCooldown;
    [SerializeField] private float _evoFirerate;
    
    [Header("Mutation Specs")]
    [SerializeField] private GameObject _mutationProjectile;
    
    [Space]
    [Header("Basic Functionality Specs")]
    [SerializeField] private GameObject _projectilePrefab;
    [SerializeField] private float _firerate;
    [SerializeField] private int _numberOfProjectiles;
    [SerializeField] private GameObject TrailRendererPrefab;
    [SerializeField] private float _trailLifespan;

    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f;
    
    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData _shoot;
    
    [Header("For Debugging")]
    [SerializeField] private float _currentCooldown;
    private bool _isShooting;
    private bool _hasUpgradedDuringShooting;

    public override void Initialize()
    {
        base.Initialize();
        _currentCooldown = _baseCooldown;
        StartCoroutine(MainOperation());
    }
    
    public override void Mutate()
    {
        base.Mutate();
        _projectilePrefab = _mutationProjectile;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (_isShooting) // in case we upgrade a clock gun shot, it still does the clone but with new levels afterwards
        {
            _hasUpgradedDuringShooting = true;
            return;
        }
        StopAllCoroutines(); //stops shoot coroutine
        Upgrade(newLevel);
        StartCoroutine(MainOperation()); //start again if started after uplevel
    }

    private void Upgrade(int newLevel)
    {
        // The max level swaps in the evo count, cooldown and fire rate. Other levels scale the
        // base cooldown, so base 5 with 0.05 at level 3 gives 4.5 seconds.
        if (newLevel == MaxUpgrades)
        {
            _numberOfProjectiles = _evoNumberOfProjectiles;
            _currentCooldown = _evoCooldown;
            _firerate = _evoFirerate;
        }
        else
        {
            _currentCooldown = _baseCooldown * (1 - _decreasePercentage_Cooldown * (newLevel - 1));
        }
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        return new[] { _decreasePercentage_Cooldown * 100};
    }

    private IEnumerator MainOperation()
    {
        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        while (playerHealth.CurrentHealth > 0)
        {
            yield return StartCoroutine(ClockwiseShooting());
            if (_hasUpgradedDuringShooting)
            {
                // Applies the level read from UpgradeLevel now that the volley has ended.
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringShooting = false;
            }
            yield return new WaitForSeconds(_currentCooldown);
        }
    }

    private IEnumerator PlaySfx()
    {
        while (_isShooting)
        {
            _shoot.Play();
            yield return null;
        }
    }

    private IEnumerator ClockwiseShooting()
    {
        _isShooting = true;
        // One wait object is reused for the whole volley, so the fire rate and the projectile
        // count are fixed when the volley starts.
        YieldInstruction currentFirerate = new WaitForSeconds(_firerate);
        // With 4 projectiles the step is π/2, so the spawn points go +z, +x, -z, -x at
        // _spawnPositionOffset from the ship.
        var stepAngle = 2 * Mathf.PI / _numberOfProjectiles;

        StartCoroutine(PlaySfx());
        for (int i = 0; i < _numberOfProjectiles; i++)
        {
            Vector3 circlePosition = new Vector3(_spawnPositionOffset * Mathf.Sin(i * stepAngle), 0f, _spawnPositionOffset * Mathf.Cos(i * stepAngle));
            circlePosition += transform.position;
            var direction = circlePosition - transform.position;
            var rotation = Quaternion.LookRotation(direction);
            
            var projectilePrefab = ECSManagerRef.PrefabLibrarySingletonData.ClockgunProjectile;
            if (_projectilePrefab == _mutationProjectile)
            {
                projectilePrefab = ECSManagerRef.PrefabLibrarySingletonData.ClockgunProjectileMutation;
            }
            
            var entity = ECSManagerRef.Spawn(projectilePrefab, circlePosition, rotation);
            // direction is not normalized, so its length is _spawnPositionOffset. An offset of 2
            // and a speed of 25 give a speed of 50 before the global game speed multiplier.
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.SetVelocity(entity, (float3)(direction * _projectileSpeed * SingletonMonoBehaviour<GameSpeed>.Instance.GlobalGameSpeedMultiplier));

            if (_projectilePrefab == _mutationProjectile)
            {
                var trail = Instantiate(TrailRendererPrefab, circlePosition, Quaternion.LookRotation(direction));
                trail.transform.SetParent(PlayerShipRef.ProjectileHolder);
                // The trail is a GameObject that follows the entity through FollowEntity, with its
                // lifetime set from _trailLifespan.
                trail.GetComponent<FollowEntity>().EntityRef = entity;
                trail.GetComponent<TrailRenderer>().time = _trailLifespan;
            }
            
            yield return currentFirerate;
        }
        // Clearing the flag here also ends PlaySfx's loop and lets later upgrades apply directly
        // again.
        _isShooting = false;
    }
}
