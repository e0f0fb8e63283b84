/*
 * Turns an enemy's death into an area blast. OnDeath gathers the colliders inside _radius on
 * _detectionLayers and drops any exploder that is already mid-blast. It then deals one
 * explosionDamageInfo hit to each enemy ship or to the player it found. DeathAnimation runs on its
 * own: it freezes the ship, turns off a collider, plays the pooled effect and shakes for half a
 * second. isExploding is set before the overlap query, so chained exploders skip each other
 * instead of triggering again.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Exploder : SpecialProperty
{
    [HideInInspector]
    public bool isExploding;

    [Header("Explosion Specs")]
    [SerializeField] float _radius;
    [SerializeField] LayerMask _detectionLayers;

    [Header("Cached Refs")]
    [SerializeField] GameObject _radiusVisualizer;
    [SerializeField] Collider myCollider;
    [SerializeField] PoolingManager.PoolId _vfxPoolId;

    DamageInfo explosionDamageInfo = new DamageInfo(1, true, "Explosion");

    public override IEnumerator DeathAnimation()
    {

        GetComponentInParent<EnemyShip>().RigidBodyRef.constraints = RigidbodyConstraints.FreezeAll;
        GetComponentInChildren<Collider>().enabled = false;

        float shakeDuration = 0.5f;

        if (_vfxPoolId != PoolingManager.PoolId.None)
        {
            // The effect is scaled to the blast diameter; a radius of 3 gives Vector3.one * 6.
            PoolingManager.Instance.Play(_vfxPoolId, transform.position, Quaternion.identity, Vector3.one * _radius * 2);
        }

        transform.DOShakePosition(shakeDuration, 0.7f, 30, 60f, false);
        yield return new WaitForSeconds(shakeDuration);

    }

    public override void OnDeath()
    {
        isExploding = true;

        // Copying into a list allows entries to be removed in place. After removing at i, stepping
        // i back keeps the next element from being skipped.
        List<Collider> collidersInRange = new List<Collider>(Physics.OverlapSphere(transform.position, _radius, _detectionLayers));

        for (int i = 0; i < collidersInRange.Count; i++)
        {
            Exploder exploder = collidersInRange[i].GetComponent<Exploder>();
            if (exploder != null && exploder.isExploding) //dont destroy exploders 
            {
                collidersInRange.RemoveAt(i);
                i--;
            }
        }

        for (int i = 0; i < collidersInRange.Count; i++)
        {


            // Once an enemy is matched, handling of that collider ends, so the player check only
            // runs for colliders that are not under an EnemyShip.
            EnemyShip enemy = collidersInRange[i].GetComponentInParent<EnemyShip>();
            if (enemy != null)
            {
                enemy.TakeDamage(explosionDamageInfo);
                continue;
            }


            if (collidersInRange[i].GetComponent<PlayerHealth>() != null)
            {
                PlayerShip.Instance.GetComponent<PlayerHealth>().TakeDamage(explosionDamageInfo);
                continue;
            }

        }
    }
}
