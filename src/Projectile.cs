/*
 * Base projectile with health. Start records the spawn point, plays a launch sound, creates an ECS
 * entity and binds its trigger and collision events. Update copies the entity's transform onto the
 * GameObject and kills the projectile when its timer runs out or it has gone too far. Hits arrive
 * through both ECS and physics callbacks, and CanPassThrough chooses which kind counts.
 * Pass-through projectiles react to triggers and lose health per hit; solid ones react to
 * collisions, damage the enemy and then die unless they bounce. Subclasses override Start, calling
 * base, and Die.
 */
using UnityEngine;

public class Projectile : HealthSystem
{
    public GameObject RootCenter;
    public PoolingManager.PoolId DeathVFXPoolId = PoolingManager.PoolId.None;
    public int Damage = 1;

    public DamageInfo DamageToEnemy;

    public AudioClip[] Sfx;

    public AudioClip[] DestroyShipSfx;

    public PoolingManager.PoolId EnemyDiedVFXPoolId = PoolingManager.PoolId.None;

    public float AutoDestroyTimer = 6f;
    
    /// <summary>
    /// Compared against straight-line distance from the spawn point, not path length.
    /// </summary>
    public float MaxDistanceToTravel = float.MaxValue;

    /// <summary>
    /// Each removes 1 health; the strings only label the cause of death.
    /// </summary>
    private DamageInfo defaultDamageToBullet = new(1, false, "Enemy");
    private DamageInfo timerDamageToBullet = new(1, false, "Timer");
    private DamageInfo distanceDamageToBullet = new(1, false, "Distance");

    [Space(15)]
    public bool CanPassThrough = true;
    public bool CanBounceOnBoarders = false;

    protected float DistanceTravel;

    private Vector3 _spawnPosition;

    [System.NonSerialized]
    public ECSManualEntity ManualEntity;

    public override void TakeDamage(DamageInfo dmgInfo)
    {
        CurrentHealth -= dmgInfo.DamageAmount;

        if (CurrentHealth <= 0)
        {
            Die(dmgInfo);
        }
    }

    public override void Die(DamageInfo dmgInfo)
    {
        // The entity is released and the object deactivated first, so the activeSelf guards in the
        // hit handlers ignore any further events.
        ManualEntity.Destroy();
        ManualEntity = null;
        gameObject.SetActive(false);

        if (DeathVFXPoolId != PoolingManager.PoolId.None)
            SingletonMonoBehaviour<PoolingManager>.Instance.Play(DeathVFXPoolId, transform.position, Quaternion.identity, Vector3.one);

        Destroy(gameObject);
    }

    protected virtual void Start()
    {
        _spawnPosition = transform.position;
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(Sfx);

        ManualEntity = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef
            .PrefabLibrarySingletonData.RotatorShip);
        
        var bridge = ManualEntity.Bind(gameObject);
        bridge.OnTriggerEnter += OnTriggerECS;
        bridge.OnCollisionEnter += OnCollisionECS;
    }

    // Update is called once per frame
    void Update()
    {
        // The entity drives the GameObject here, so movement comes from the ECS side.
        ManualEntity.GetTransformFromEntity(transform);
        AutoDestroyTimer -= Time.deltaTime;
        if (AutoDestroyTimer <= 0f)
        {
            // Both expiry checks can pass in the same frame; the distance check is skipped once
            // the timer has killed the projectile.
            Die(timerDamageToBullet);
            return;
        }
        
        DistanceTravel = Vector3.Distance(_spawnPosition, transform.position);
        if (DistanceTravel >= MaxDistanceToTravel)
        {
            Die(distanceDamageToBullet);
        }
    }

    private void OnCollisionECS(Unity.Entities.Entity otherEntity)
    {
        if (!gameObject.activeSelf)
            return;

        // Solid projectiles handle collisions; pass-through ones handle triggers instead.
        if (CanPassThrough)
            return;

        if (ManualEntity.HelperIsEntityEnemyShip(otherEntity))
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(DestroyShipSfx);
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToShip(otherEntity, DamageToEnemy);
        }

        // On this ECS path a solid projectile dies outright, whatever its health; the physics path
        // below removes 1 health instead.
        if (!CanBounceOnBoarders)
        {
            Die(defaultDamageToBullet);
        }
    }

    private void OnTriggerECS(Unity.Entities.Entity otherEntity)
    {
        if (!gameObject.activeSelf)
            return;

        if (!CanPassThrough)
            return;

        if (ManualEntity.HelperIsEntityEnemyShip(otherEntity))
        {
            if (EnemyDiedVFXPoolId != PoolingManager.PoolId.None)
            {
                SingletonMonoBehaviour<PoolingManager>.Instance.Play(EnemyDiedVFXPoolId, ManualEntity.HelperGetEntityPosition(otherEntity), Quaternion.identity,
                    Vector3.one);
            }
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToShip(otherEntity, DamageToEnemy);
        }

        // Every trigger entry costs 1 health, enemy or not. Example: CurrentHealth 3 dies on the
        // third trigger.
        TakeDamage(defaultDamageToBullet);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!gameObject.activeSelf)
            return;

        if (CanPassThrough)
            return;

        EnemyShip enemy = collision.gameObject.GetComponentInParent<EnemyShip>();
        if (enemy != null)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(DestroyShipSfx);
            enemy.TakeDamage(DamageToEnemy);
            // The VFX plays on any enemy hit with a SubshipRef, whether or not that hit killed the
            // enemy.
            if (EnemyDiedVFXPoolId != PoolingManager.PoolId.None && enemy.SubshipRef != null)
                SingletonMonoBehaviour<PoolingManager>.Instance.Play(EnemyDiedVFXPoolId, enemy.SubshipRef.transform.position, Quaternion.identity, Vector3.one);
        }

        if (!CanBounceOnBoarders)
        {
            TakeDamage(defaultDamageToBullet);
        }
    }


    void OnTriggerEnter(Collider other)
    {
        if (!gameObject.activeSelf)
            return;

        if (!CanPassThrough)
            return;


        EnemyShip enemy = other.gameObject.GetComponentInParent<EnemyShip>();
        if (enemy != null)
        {
            if (EnemyDiedVFXPoolId != PoolingManager.PoolId.None && enemy.SubshipRef != null)
            {
                SingletonMonoBehaviour<PoolingManager>.Instance.Play(EnemyDiedVFXPoolId, enemy.SubshipRef.transform.position, Quaternion.identity, Vector3.one);
            }
            enemy.TakeDamage(DamageToEnemy);
        }

        // Same 1-health cost as the ECS trigger path, even when the other collider is not an
        // enemy.
        TakeDamage(defaultDamageToBullet);
    }
}
