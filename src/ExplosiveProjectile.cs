/*
 * On death the projectile hides its model, freezes in place and plays VFX sized to the explosion.
 * Exploding widens the kill-zone sphere for ExplosionDuration and then disables it. The object is
 * destroyed two seconds after that.
 */
using System.Collections;
using UnityEngine;

public class ExplosiveProjectile : Projectile
{
    [Header("Explosive Specs")]
    public float ExplosionRadius;
    public float ExplosionDuration;
    
    [SerializeField] private SphereCollider _killZone;
    [SerializeField] private MeshRenderer _model;
    [SerializeField] private Rigidbody _rb;

    public override void Die(DamageInfo dmgInfo)
    {
        // Only a death at exactly zero health explodes; any Die call with health below zero does
        // nothing, so later hits do not repeat the explosion.
        if (CurrentHealth < 0)
        {
            return;
        }
        Debug.Log(GetInstanceID());
        _model.enabled = false;
        _rb.constraints = RigidbodyConstraints.FreezeAll;

        if (DeathVFXPoolId != PoolingManager.PoolId.None)
            SingletonMonoBehaviour<PoolingManager>.Instance.Play(DeathVFXPoolId, transform.position, Quaternion.identity, Vector3.one * ExplosionRadius * 2);

        StartCoroutine(Exploding());
        Destroy(gameObject, ExplosionDuration + 2);
    }


    IEnumerator Exploding()
    {
        // The kill zone grows at once and stays at full radius until the wait ends.
        _killZone.radius = ExplosionRadius;
        yield return new WaitForSeconds(ExplosionDuration);
        _killZone.enabled = false;
    }
}
