/*
 * Makes an enemy untargetable and raises its health to int.MaxValue so it is hard to kill. After
 * _lifespan seconds it deals the enemy damage equal to whatever health it has left.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Ghost : SpecialProperty
{
    [SerializeField] float _lifespan;

    IEnumerator Start()
    {
        GetComponentInParent<EnemyShip>().CanBeTargeted = false;

        var healthRef = GetComponentInParent<HealthSystem>();
        healthRef.CurrentHealth = int.MaxValue;
        healthRef.MaxHealth = int.MaxValue;

        yield return new WaitForSeconds(_lifespan);

        // Damage equal to CurrentHealth, however far it has dropped, empties the pool exactly.
        healthRef.TakeDamage(new DamageInfo(healthRef.CurrentHealth, false, "SelfDestruction"));

    }

    public override IEnumerator DeathAnimation()
    {

        GetComponentInParent<EnemyShip>().RigidBodyRef.constraints = RigidbodyConstraints.FreezeAll;
        GetComponentInChildren<Collider>().enabled = false;

        float shakeDuration = 0.5f;

        // A half-second shake, a little weaker than the exploder's, plays before the death goes
        // on.
        transform.DOShakePosition(shakeDuration, 0.5f, 30, 60f, false);
        yield return new WaitForSeconds(shakeDuration);

    }
}
