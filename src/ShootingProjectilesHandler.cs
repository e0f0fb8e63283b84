/*
 * Fires projectiles for a ship upgrade on a timer: Update counts time and, each time
 * CurrentFireRate elapses, fires one shot or, once evolved, starts a burst coroutine.
 * GetNewDirection picks an aim direction and the missile targets; Shoot then uses them to spawn
 * either a missile GameObject or an ECS projectile entity. Upgrade levels shorten the fire
 * interval, and the maximum level switches to burst firing. A mutated sniper starts a coroutine
 * that spawns two angled projectiles at the point where the main shot has travelled a set
 * distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class ShootingProjectilesHandler : ShipUpgrades
{
    #region Parameters
    
    [Header("Shooting Specs")]
    [SerializeField] private float _baseFireRate;
    
    [Header("Evo Specs")]
    [SerializeField] private float _burstInterval;
    /// <summary>
    /// Number of shots in one evolved burst, fired _burstInterval seconds apart.
    /// </summary>
    [SerializeField] private int _numOfProjectiles;
    /// <summary>
    /// When true, each shot in a burst re-aims; otherwise the whole burst uses the direction chosen
    /// when the burst starts.
    /// </summary>
    [SerializeField] private bool _findNewTargetOnEveryBurst = false;

    [Header("Mutation Specs")] 
    [SerializeField] private GameObject _mutatedProjectilePrefab;

    #endregion
    
    [Header("Basic Functionality Specs")]
    public GameObject ProjectilePrefab;
    [SerializeField] private AimingStyle _aimingStyle;
    /// <summary>
    /// Distance from the ship, along the firing direction, at which projectiles appear.
    /// </summary>
    [SerializeField] private float _launchRadius;
    public Vector3 FixedDirection;
    
    #region Upgrading Specs

    [Header("Upgrading Specs")] 
    [SerializeField] private float _decreasePercentage_Firerate = 0.05f;

    [ShowIf("ID", IdUpgrade.Sniper)] 
    [SerializeField] private float _splitMutatedSniperAfterDistanceTraveled = 6;

    [ShowIf("ID", IdUpgrade.Sniper)] 
    [SerializeField] private float _angleOfSpawnsOfMutatedSniper = 45;
    
    #endregion
    
    #region Audio

    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData _shoot;
    
    #endregion
    
    [SerializeField] private float _projectileSpeed = 25f;

    #region For Debugging

    [Header("For Debugging")]
    public float CurrentFireRate;
    
    [HideInInspector] public Destroyer DestroyerRef;
    
    #endregion

    /// <summary>
    /// Seconds since the last firing event, compared against CurrentFireRate in Update.
    /// </summary>
    private float _timePassed;
    private AutoAimTargetingSystem _targetingSystem;
    private bool _hasEvolve;
    /// <summary>
    /// Set by GetNewDirection and read by Shoot, so they must be refreshed by GetNewDirection
    /// before each missile is spawned.
    /// </summary>
    private Transform _currentMissileTarget;
    private Unity.Entities.Entity _currentMissileTargetECS;

    [Range(0f, 1f)]
    public float LocalVolumeAdjuster;
    private float LastTimePlayedSFX;
    public float SFXLimitRepeatEvery = 0.1f;

    public void SetAimingStyle(AimingStyle newStyle) => _aimingStyle = newStyle;

    private void OnValidate()
    {
        // The evolved level keeps the fire rate of level MaxUpgrades-1, so the burst must fit
        // inside that interval. Example: base 1, decrease 0.05, MaxUpgrades 6 gives
        // 1*(1-0.05*4)=0.8s, and a burst of 5 shots 0.1s apart takes 0.5s, so no error is logged.
        if (_burstInterval * _numOfProjectiles >
            _baseFireRate * (1 - _decreasePercentage_Firerate * (MaxUpgrades - 2)))
        {
            Debug.LogError("Decrease burstInterval or numOfProjectiles, currently burst shooting will overlap with normal firing");
        }
    }

    [Button]
    public override void Mutate()
    {
        base.Mutate();
        ProjectilePrefab = _mutatedProjectilePrefab;
    }
    
    #region Overriding Methods
    
    // Called when acquired by player
    public override void Initialize()
    {
        base.Initialize();
        _targetingSystem = GetComponentInParent<AutoAimTargetingSystem>();
        CurrentFireRate = _baseFireRate;
        // Starting the timer full makes the first Update fire at once instead of waiting a whole
        // interval.
        _timePassed = CurrentFireRate;
    }

    // Called when the upgrade is leveled up
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        // Reaching MaxUpgrades only turns on burst firing and leaves CurrentFireRate at the
        // previous level's value.
        if (newLevel == MaxUpgrades)
        {
            _hasEvolve = true;
            return;
        }
        
        // Each level past 1 removes a fixed share of the base interval. Example: base 1, 0.05,
        // level 3 gives 1*(1-0.1)=0.9s.
        CurrentFireRate =  _baseFireRate * (1 - _decreasePercentage_Firerate * (newLevel - 1));
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        float[] fireRates = new float[1];
        
        // Returns the per-level decrease as a percentage, e.g. 0.05 becomes 5.
        fireRates[0] = _decreasePercentage_Firerate * 100;

        return fireRates;
    }

    #endregion

    private void Update()
    {
        _timePassed += Time.deltaTime;
        
        // Once the right interval has passed between each shooting
        if (_timePassed >= CurrentFireRate)
        {
            // Any time beyond the interval is dropped, so the next shot is timed from this frame.
            _timePassed = 0;
            
            // how fast each projectile spawns
            if (_hasEvolve)
            {
                StartCoroutine(BurstShooting());
            }
            else // default shooting
            {
                Vector3 newDirection = GetNewDirection();

                Shoot(newDirection);
            }
            
            // Played once per firing event, so a burst plays it once and not once per projectile.
            _shoot.Play();
        }
    }

    // How each projectile spawns (burst shooting)
    private IEnumerator BurstShooting()
    {
        YieldInstruction firerate = new WaitForSeconds(_burstInterval);
        // Aimed once up front so the burst has a direction even when it is not re-aimed per shot.
        Vector3 finalDirection = GetNewDirection();
        
        for (int i = 0; i < _numOfProjectiles; i++)
        {
            if (_findNewTargetOnEveryBurst)
            {
                finalDirection = GetNewDirection();
            }
            Shoot(finalDirection);

            // With a zero interval, every shot of the burst is fired in the same frame.
            if(_burstInterval > 0)
                yield return firerate;
        }
    }
    
    // Main instantiating and initializing works
    private void Shoot(Vector3 direction)
    {
        Vector3 spawnOffset = _launchRadius * direction;

        // In the missile style, direction only offsets the spawn point; the missile gets its
        // targets from the fields set by GetNewDirection.
        if (_aimingStyle == AimingStyle.Missile)// if missile, do it this way
        {
            GameObject proj = Instantiate(DestroyerRef.GetMissilePrefab(), transform.position + spawnOffset, Quaternion.identity);
            Missile.TargetData ecsTarget = new Missile.TargetData(_currentMissileTarget, true, 2);
            ecsTarget.CurrentTargetECS = _currentMissileTargetECS;
            proj.GetComponent<Missile>().Specs = ecsTarget;
            // Parented under the player's projectile holder.
            proj.transform.SetParent(PlayerShipRef.ProjectileHolder);
        }
        else // handle with ecs
        {
            Quaternion rotation = Quaternion.LookRotation(direction);
            // The prefab depends on two choices: sniper or not, then mutated or not. Only the
            // mutated sniper sets isMutatedOfSniper.
            Unity.Entities.Entity prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.AutomAimProjectile;
            bool isMutatedOfSniper = false;
            if (ID == IdUpgrade.Sniper)
            {
                prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.SniperProjectile;

                if (IsMutated)
                {
                    prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.SniperProjectileMutation;
                    isMutatedOfSniper = true;
                }
            }
            else
            {
                if (IsMutated)
                {
                    prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.AutomAimProjectileMutation;
                }
            }
            
            Unity.Entities.Entity proj = ECSManagerRef.Spawn(prefabToSpawn, transform.position + spawnOffset, rotation);
            // Speed is scaled by the global game speed at the moment of firing.
            ECSManager.Instance.ECSManagerSystemRef.SetVelocity(proj, direction * _projectileSpeed * GameSpeed.Instance.GlobalGameSpeedMultiplier);
            
            if(isMutatedOfSniper)
                StartCoroutine(HandleSplittingProjectile(transform.position + spawnOffset, direction));
        }
    }
    
    private IEnumerator HandleSplittingProjectile(Vector3 mainProjectileSpawnPos, Vector3 mainProjectileDirection)
    {
        // how long does it take for the projectile to reach the specs set for splitting
        float timeForSplit = _splitMutatedSniperAfterDistanceTraveled / (_projectileSpeed * GameSpeed.Instance.GlobalGameSpeedMultiplier);
        
        // Waits the time the main shot needs to cover the split distance. Example: 6 / (25 * 1) =
        // 0.24s.
        yield return new WaitForSeconds(timeForSplit);
        
        // Calculate the position of the bullet when it's split
        Vector3 posWhenSplit = (mainProjectileDirection * _splitMutatedSniperAfterDistanceTraveled) + mainProjectileSpawnPos;
        
        // The split point is worked out from the spawn position and direction, not read from the
        // entity. Iteration 0 turns the direction by +angle about the Y axis, and iteration 1 by
        // -angle.
        for (int i = 0; i < 2; i++)
        {
            // Calculate the direction where the projectile goes after being spelit
            Vector3 directionAfterSplit = Vector3.zero;
            if (i % 2 == 0)
            {
                directionAfterSplit = Quaternion.AngleAxis(_angleOfSpawnsOfMutatedSniper, Vector3.up) * mainProjectileDirection;
            }
            else
            {
                directionAfterSplit = Quaternion.AngleAxis(-_angleOfSpawnsOfMutatedSniper, Vector3.up) * mainProjectileDirection;   
            }
            
            // Spawn prefab then apply the velocity
            Unity.Entities.Entity prefabToSpawn = ECSManagerRef.PrefabLibrarySingletonData.SniperProjectileMutation;
            // These entities are spawned here directly without starting HandleSplittingProjectile,
            // so they do not split again.
            Unity.Entities.Entity proj = ECSManagerRef.Spawn(prefabToSpawn, posWhenSplit, Quaternion.LookRotation(directionAfterSplit));
            ECSManager.Instance.ECSManagerSystemRef.SetVelocity(proj, directionAfterSplit * _projectileSpeed * GameSpeed.Instance.GlobalGameSpeedMultiplier);
        }
        
    }

    private Vector3 GetNewDirection()
    {
        // Fallback aim: straight right, with the missile's transform target set to the right
        // border and no ECS target.
        Vector3 direction = Vector3.right;
        _currentMissileTarget = GeometrySurvivor_Border.Instance.Right;
        _currentMissileTargetECS = Unity.Entities.Entity.Null;

        // With enemies alive, a random ECS enemy sets the default direction, which the aiming
        // style below may replace.
        if (WaveSpawner.Instance.AliveEnemyCount != 0)
        {
            int index = UnityEngine.Random.Range(0, WaveSpawner.Instance.AliveEnemyShipsECS.Count);
            _currentMissileTargetECS = WaveSpawner.Instance.AliveEnemyShipsECS[index];
            direction = ((Vector3)ECSManagerRef.EntityManager.GetComponentData<Unity.Transforms.LocalTransform>(_currentMissileTargetECS).Position - transform.position).normalized;
        }
        
        // Fixed and PlayerFacingDirection always replace the direction. The two auto-aim styles
        // keep the random-enemy or fallback direction when no target is available.
        switch (_aimingStyle)
        {
            case AimingStyle.Fixed:
                direction = FixedDirection.normalized;
                break;
            case AimingStyle.PlayerFacingDirection:
                direction = PlayerShipRef.DirectionMoving.normalized;
                break;
            case AimingStyle.ClosestAutoAim:
                Target closestTarget = _targetingSystem.GetAvailableTarget(true);

                if (closestTarget != null)
                {
                    direction = (closestTarget.GetTargetPosition() - transform.position).normalized;
                }
                break;
            case AimingStyle.FarthestAutoAim:
                Target farthestTarget = _targetingSystem.GetAvailableTarget(false);

                if (farthestTarget != null)
                {
                    direction = (farthestTarget.GetTargetPosition() - transform.position).normalized;
                }
                break;
                // FOR MISSILE ONLY
            case AimingStyle.Missile:
                // Missile keeps the direction found above and changes only the ECS target to the
                // closest available target.
                Target missileTarget = _targetingSystem.GetAvailableTarget(true);

                if (missileTarget != null)
                {
                    _currentMissileTargetECS = missileTarget.EntityRef;
                }
                break;
        }
        return direction;
    }

    public enum AimingStyle
    {
        Fixed,
        PlayerFacingDirection,
        ClosestAutoAim,
        FarthestAutoAim,
        Missile
    }
}
