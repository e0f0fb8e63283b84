/*
 * Runs a repeating slingshot attack: an ECS projectile is spawned at the ship with physics off, so
 * it stays put and grows as the ship moves away. It is then locked and carried along with the ship
 * for a while, and finally launched from the ship's last position toward the projectile.
 * MainOperation repeats this with a cooldown until the player's health reaches zero. Level-ups
 * that arrive during forming are deferred through _isSlingForming and
 * _hasUpgradedDuringSlingForming and applied after the current shot. LateUpdate caches the
 * projectile's world transform, and the holding and launch steps read that cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class SlingshotGun : ShipUpgrades
{
    #region Parameters
    [Header("Slingshot Gun Specs")]
    [SerializeField] private float _baseMaxProjectileSize = 2;
    
    [Header("Upgrading Specs")]
    [SerializeField] private float _increasePercetage_ProjectileSize = 0.05f;
    
    [Header("Evo Specs")]
    [SerializeField] private float _evoCooldown;
    
    [Header("Mutation Specs")]
    [SerializeField] private GameObject _mutationProjectilePrefab;
    [SerializeField] private Gradient _mutationHoldingGradient;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private float _aimingDuration = 2;
    [SerializeField] private float _holdingDuration = 1;
    [SerializeField] private float _cooldown;
    [SerializeField] private float _minimumProjectileSize = 1;
    [SerializeField] private GameObject _penetratingProjectilePrefab;
    [SerializeField] private float _projectileDistanceTravelledLimit = 200f;
    [SerializeField] private float _projectileLifeSpan = 3;
    [SerializeField] private int _numberOfPenetratingEnemies = 5;
    [SerializeField] private LineRenderer _lineRenderer;
    [SerializeField] private float _projectileSpeed;
    [SerializeField] private Gradient _holdingGradient;
    #endregion

    #region Audio

    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData _forming2;
    [SerializeField] private SoundFXEngineAudioClipData _locked2;
    [SerializeField] private SoundFXEngineAudioClipData _shoot2;
    
    #endregion
    
    #region For Debugging

    [Header("For Debugging")]
    [SerializeField] private float _currentMaxProjectileSize;
    
    #endregion
    
    private Projectile _projectile;
    private Gradient _originalGradient;
    private bool _isSlingForming;
    private bool _hasUpgradedDuringSlingForming = false;
    private DamageInfo damageToEnemyOnImpact = new DamageInfo(100, true, "Slingshot");
    private Unity.Entities.Entity _currentProjectileEntity;
    /// <summary>
    /// Refreshed in LateUpdate while the entity exists; if it is destroyed, the last value stays.
    /// </summary>
    private Unity.Transforms.LocalToWorld _currentProjectileLTW;

    #region Overriding Methods
    public override void Initialize()
    {
        base.Initialize();
        _currentMaxProjectileSize = _baseMaxProjectileSize;
        _originalGradient = _lineRenderer.colorGradient;
        StartCoroutine(MainOperation());
    }

    public override void Mutate()
    {
        base.Mutate();
        _penetratingProjectilePrefab = _mutationProjectilePrefab;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        
        // Upgrading mid-sling is postponed so the running SlingForming coroutine is not cut off;
        // MainOperation applies it afterwards.
        if (_isSlingForming)
        {
            _hasUpgradedDuringSlingForming = true;
            return;
        }
        
        // Restarting the loop also cancels any pending cooldown, so a new sling starts at once.
        StopAllCoroutines();
        Upgrade(newLevel);

        StartCoroutine(MainOperation());
    }

    private void Upgrade(int newLevel)
    {
        // At the evolved level the cooldown is replaced and the size uses newLevel-2, so it
        // matches the previous level. Example: base 2, 0.05, MaxUpgrades 6 gives 2*(1+0.2)=2.4,
        // the same as level 5.
        if (newLevel == MaxUpgrades)
        {
            _cooldown = _evoCooldown;
            _currentMaxProjectileSize = _baseMaxProjectileSize * (1 + _increasePercetage_ProjectileSize * (newLevel - 2));
            return;
        }
        // Example: base 2, 0.05, level 3 gives 2*(1+0.1)=2.2.
        _currentMaxProjectileSize = _baseMaxProjectileSize * (1 + _increasePercetage_ProjectileSize * (newLevel - 1));
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        float[] projectileSize = new float[1];
        
        projectileSize[0] = _increasePercetage_ProjectileSize * 100;

        return projectileSize;
    }

    #endregion

    IEnumerator MainOperation()
    {
        // Reference just to check if the player is dead
        PlayerHealth playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        
        // Main operation happens nonstop until player is dead
        while (playerHealth.CurrentHealth > 0)
        {
            yield return StartCoroutine(SlingForming());
            if (_hasUpgradedDuringSlingForming)
            {
                // UpgradeLevel is read here, so only the level current after the sling is applied,
                // even if several level-ups came during it.
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringSlingForming = false;
            }
            yield return new WaitForSeconds(_cooldown);
        }
    }

    IEnumerator SlingForming()
    {
        _isSlingForming = true;
        
        // Instantiate projectiles
        Unity.Entities.Entity prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.SlingshotProjectile;
        // Mutation is detected by comparing prefab references, which only match after Mutate has
        // run.
        if (_penetratingProjectilePrefab == _mutationProjectilePrefab)
        {
            prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.SlingshotProjectileMutation;
        }
        
        // Spawn Projectiles And & adjust component data values
        _currentProjectileEntity = ECSManagerRef.Spawn(prefabToSpawn, transform.position, Quaternion.identity);
        // With physics off, the projectile stays at its spawn point while the ship moves away.
        ECSManagerRef.RemovePhysicsFromSimulation(_currentProjectileEntity);
        // Component data is a copy, so it must be written back with SetComponentData.
        var pcd = ECSManagerRef.EntityManager.GetComponentData<ECSProjectile_ComponentData>(_currentProjectileEntity);
        pcd.PassThoughMaxEnemiesToKill = _numberOfPenetratingEnemies;
        pcd.AutoDestroyTimer = _projectileLifeSpan;
        pcd.MaxDistanceToTravel = _projectileDistanceTravelledLimit;
        ECSManagerRef.EntityManager.SetComponentData(_currentProjectileEntity, pcd);
        
        float timePassed = 0f;
        float retractingLineRendererDuration = .3f;

        // Forming process
        Unity.Transforms.LocalTransform projectileLT = ECSManagerRef.EntityManager.GetComponentData<Unity.Transforms.LocalTransform>(_currentProjectileEntity);
        _forming2.Play();        
        projectileLT.Scale = _minimumProjectileSize;
        ECSManagerRef.EntityManager.SetComponentData(_currentProjectileEntity, projectileLT);
        _lineRenderer.colorGradient = _originalGradient;
        _lineRenderer.enabled = true;
        // Distance for full size: e.g. movement speed 5 times 2s aiming gives 10.
        float maxDistancePlayerCanTravelDuringAiming = PlayerShipRef.MovementSpeed * _aimingDuration;
        while (timePassed < _aimingDuration)
        {
            // Size grows with the ship's distance from the projectile. Example: distance 5 of 10
            // gives 0.5, so scale 1 to 2.2 gives 1.6.
            float lerpMultiplier = Mathf.Clamp01(Vector3.Distance(transform.position, projectileLT.Position) / maxDistancePlayerCanTravelDuringAiming);
            projectileLT.Scale = Mathf.Lerp(_minimumProjectileSize, _currentMaxProjectileSize, lerpMultiplier);
            // LookRotation needs a non-zero vector, so rotation is only updated once the ship has
            // moved off the spawn point.
            if ((Vector3)projectileLT.Position != transform.position)
            {
                Vector3 direction = (Vector3)projectileLT.Position - transform.position;
                projectileLT.Rotation = Quaternion.LookRotation(direction.normalized);
            }
            ECSManagerRef.EntityManager.SetComponentData(_currentProjectileEntity, projectileLT);
                
            _lineRenderer.SetPosition(0, transform.position);
            _lineRenderer.SetPosition(1, projectileLT.Position);
        
            timePassed += Time.deltaTime;
            yield return null;
        }
        
        // Lock Event
        ECSManagerRef.AddPhysicsSimulation(_currentProjectileEntity);
        _locked2.Play();
        timePassed = 0;
        
        _lineRenderer.colorGradient = IsMutated? _mutationHoldingGradient : _holdingGradient;
        // Physics is now on, so copying the player's linear velocity each frame keeps the
        // projectile at a fixed offset from the moving ship.
        while (timePassed < _holdingDuration)
        {
            var playerVelocity = ECSManagerRef.EntityManager.GetComponentData<Unity.Physics.PhysicsVelocity>(PlayerShipRef.ManualEntityRef.EntityRef);

            ECSManagerRef.SetVelocity(_currentProjectileEntity, playerVelocity.Linear);
            
            yield return null;
            
            timePassed += Time.deltaTime;
            _lineRenderer.SetPosition(0, transform.position);
            // Reads the LateUpdate cache because the physics-driven position no longer matches the
            // earlier LocalTransform copy.
            _lineRenderer.SetPosition(1, _currentProjectileLTW.Position);
        }
        
        // The launch direction is taken from this position, not from where the ship is later.
        Vector3 lastPlayerPos = transform.position;
        ECSManagerRef.SetVelocity(_currentProjectileEntity, Vector3.zero);

        timePassed = 0;
        while (timePassed < retractingLineRendererDuration)
        {
            // The line's ship end slides to the projectile over 0.3s, retracting the band.
            Vector3 currentFirstLineRendererPos = Vector3.Lerp(lastPlayerPos, _currentProjectileLTW.Position, timePassed / retractingLineRendererDuration); 
            _lineRenderer.SetPosition(0, currentFirstLineRendererPos);
            _lineRenderer.SetPosition(1, _currentProjectileLTW.Position);
            yield return null;

            timePassed += Time.deltaTime;
        }
        _lineRenderer.enabled = false;
        
        // Shooting Event
        _shoot2.Play();
        // Launch points from the ship's last position toward the projectile, like a released
        // slingshot.
        Vector3 directionToShootAt = (Vector3)_currentProjectileLTW.Position - lastPlayerPos;
        directionToShootAt = directionToShootAt.normalized;
        // If the two points coincide, a random direction in the XZ plane is used so the projectile
        // still moves.
        if (directionToShootAt == Vector3.zero)
        {
            directionToShootAt = Quaternion.AngleAxis(Random.value * 360, Vector3.up) * Vector3.right;
        }
        
        ECSManagerRef.SetVelocity(_currentProjectileEntity, directionToShootAt * _projectileSpeed * GameSpeed.Instance.GlobalGameSpeedMultiplier);

        // Cleared only after launch, so upgrades during the whole sequence go through the deferred
        // path.
        _isSlingForming = false;
    }

    void LateUpdate()
    {
        // Guards reads after the projectile entity has been destroyed.
        if (ECSManagerRef.EntityManager.Exists(_currentProjectileEntity))
        {
            _currentProjectileLTW = ECSManagerRef.EntityManager.GetComponentData<Unity.Transforms.LocalToWorld>(_currentProjectileEntity);     
        }
    }
}
