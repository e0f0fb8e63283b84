/*
 * A Projectile whose death leaves its trail behind. Start matches the particle and trail lifetimes
 * to _trailLifespan. Die hides the model and collider, freezes the body and delays destruction by
 * that same lifespan, so both trails fade out in place. Particles that collide with enemy ships
 * keep dealing damage in the meantime.
 */
using UnityEngine;

public class DamagingTrailProjectile : Projectile
{
    [Header("Damaging Trail Specs")]
    [SerializeField] private float _trailLifespan;
    
    [SerializeField] private MeshRenderer _model;
    [SerializeField] private Collider _collider;
    [SerializeField] private ParticleSystem _particleSystem;
    [SerializeField] private TrailRenderer _trailRenderer;
    
    protected override void Start()
    {
        base.Start();
        ParticleSystem.MainModule mainModule = _particleSystem.main;
        // MainModule is a handle into the particle system, so setting its value changes the system
        // itself.
        mainModule.startLifetime = _trailLifespan;
        _trailRenderer.time = _trailLifespan;
    }

    public override void Die(DamageInfo dmgInfo)
    {
        // Freezing keeps the remaining trail where the projectile died.
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;

        if (DeathVFXPoolId != PoolingManager.PoolId.None)
            SingletonMonoBehaviour<PoolingManager>.Instance.Play(DeathVFXPoolId, transform.position, Quaternion.identity, Vector3.one);

        _model.enabled = false;
        _collider.enabled = false;
        // The delay lets the last emitted particles and trail segments live out their full
        // lifetime.
        Destroy(gameObject, _trailLifespan);
    }

    private void OnParticleCollision(GameObject other)
    {
        // Runs for each particle collision, so one burst can damage an enemy several times.
        EnemyShip enemy = other.gameObject.GetComponentInParent<EnemyShip>();
        if (enemy != null)
        {
            enemy.TakeDamage(DamageToEnemy);
            // The enemy-died effect plays only for an enemy left with no health.
            if (EnemyDiedVFXPoolId != PoolingManager.PoolId.None && enemy.CurrentHealth <= 0)
                SingletonMonoBehaviour<PoolingManager>.Instance.Play(EnemyDiedVFXPoolId, enemy.transform.position, Quaternion.identity, Vector3.one);
        }
    }
}
