/*
 * Handles an enemy ship's health and death on top of HealthSystem. Awake gives each ship a unique
 * name suffix. TakeDamage calls Die only once health reaches zero. Die then chooses between an
 * immediate teardown and one that waits for an optional SpecialProperty's death animation. Both
 * paths end in DestroyShip, which updates the wave bookkeeping, drops loot, plays the effects and
 * removes the object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class EnemyShip : HealthSystem
{
    public GeometrySurvivor_Subship SubshipRef;
    public Rigidbody RigidBodyRef;

    [System.NonSerialized]public float TimeSpawned;
    
    public float StandStillOnSpawnDuration = 1;
    public bool CanBeTargeted = true;
    public bool IsFullyActivated;

    public GridColorEffectManager GridColorEffectManager;

    private int _animatedDeathCounter_DEBUG;

    private bool _startHasRun_DEBUG;
    
    private void Awake()
    {
        TagThisShipWithNumber();
    }

    private void Start()
    {
        SubshipRef = GetComponentInChildren<GeometrySurvivor_Subship>();
        if (SubshipRef == null)
        {
            // Only the object's name is logged. PlayAllDeathEffects later skips fragments when
            // SubshipRef is null.
            Debug.LogError(gameObject.name);
        }
        _startHasRun_DEBUG = true;
    }

    private void TagThisShipWithNumber()
    {
        if (SingletonMonoBehaviour<WaveSpawner>.Instance == null)
        {
            // The "_tester" suffix is used when no WaveSpawner exists. Random.Range with ints
            // excludes the maximum, giving 0 to 99.
            gameObject.name += "_tester" + Random.Range(0, 100);
            return;
        }

        gameObject.name += SingletonMonoBehaviour<WaveSpawner>.Instance.EnemyIdCounter;
        SingletonMonoBehaviour<WaveSpawner>.Instance.EnemyIdCounter++;
    }

    public override void TakeDamage(DamageInfo dmgInfo)
    {
        // Damage is ignored until the ship is fully activated, which also keeps it from dying
        // during spawn, and once it is dying, so Die runs once.
        if (!IsFullyActivated || CurrentHealth <= 0) return;
        
        CurrentHealth -= dmgInfo.DamageAmount;

        if (CurrentHealth <= 0)
        {
            Die(dmgInfo);
        }
    }

    public override void Die(DamageInfo dmgInfo)
    {
        // If the player is already dead, special death behaviour and animations are skipped and
        // the ship is torn down at once.
        if (SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerHealth>().CurrentHealth <= 0)
        {
            DestroyShip(dmgInfo);
        }
        else
        {
            var specialProperty = GetComponentInChildren<SpecialProperty>();
            
            if (specialProperty != null)
            {
                if (specialProperty.HasDeathAnimation)
                {
                    // While the animation runs, CurrentHealth stays at or below zero, so
                    // TakeDamage ignores further hits. OnDeath and DestroyShip run only after the
                    // animation coroutine finishes.
                    StartCoroutine(AnimatedDeath(dmgInfo, specialProperty));
                }
                else
                {
                    specialProperty.OnDeath();
                    DestroyShip(dmgInfo);
                }
            }
            else
            {
                DestroyShip(dmgInfo);
            }
        }
    }
    
    private System.Collections.IEnumerator AnimatedDeath(DamageInfo dmgInfo, SpecialProperty specialProperty)
    {
        _animatedDeathCounter_DEBUG++;
        yield return StartCoroutine(specialProperty.DeathAnimation());
        specialProperty.OnDeath();
        DestroyShip(dmgInfo);
    }

    private void DestroyShip(DamageInfo dmgInfo)
    {
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnEnemyDied(this);
        
        // The ship is removed from the spawner's alive list and counted as dead before the object
        // is destroyed.
        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShips.Remove(this);
        SingletonMonoBehaviour<WaveSpawner>.Instance.DeadEnemiesCounter++;
        
        if (dmgInfo.DropLoot)
        {
            SingletonMonoBehaviour<LootManager>.Instance.SpawnLoot(this.transform.position, dmgInfo);
        }

        PlayAllDeathEffects(dmgInfo);

        // The object is deactivated first so it disappears immediately, since Destroy takes effect
        // only at the end of the frame.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private void PlayAllDeathEffects(DamageInfo dmgInfo = null)
    {
        if (SubshipRef != null)
        {
            // Fragments spawn only for ships that are visible and whose subship has at least one
            // fragment prefab.
            if (Helpers.IsVisible(this.transform.position) && SubshipRef.FragmentsPrefabs != null && SubshipRef.FragmentsPrefabs.Length > 0)
            {
                SingletonMonoBehaviour<FragmentSpawnManager>.Instance.FragmentManagerRef.Spawn(this, dmgInfo);
            }
        }
        
        // This expects a GridColorEffectManager on the same GameObject, because it reads that
        // component's color through GetComponent.
        SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.PlayShipDeathEffect(this.transform.position, GetComponent<GridColorEffectManager>().Data.Color);
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
