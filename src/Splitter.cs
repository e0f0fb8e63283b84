/*
 * On death, releases pre-placed child minions. Each one is moved under the spawner's enemy holder,
 * activated, registered as alive and flung by an explosion force centered two units ahead of the
 * splitter.
 */
using UnityEngine;

public class Splitter : SpecialProperty
{
    [SerializeField] float ExplosionForceMin;
    [SerializeField] float ExplosionForceMax;
    [SerializeField] float ExplosionRadius;

    [Header("Cached Refs")]
    [SerializeField] GameObject[] _minions;

    public override void OnDeath()
    {
        if(!IgnoreProperty)
            SpawnMinions();
    }

    private void SpawnMinions()
    {
        for (int i = 0; i < _minions.Length; i++)
        {
            // Reparenting before activation puts the minions in the holder rather than under the
            // dying ship.
            _minions[i].transform.parent = WaveSpawner.Instance.EnemyHolder;
            _minions[i].SetActive(true);       
            WaveSpawner.Instance.AliveEnemyShips.Add(_minions[i].GetComponent<EnemyShip>());
            _minions[i].GetComponent<EnemyShip>().RigidBodyRef.AddExplosionForce(
                 Random.Range(ExplosionForceMin, ExplosionForceMax),transform.forward * 2 +
                transform.position, ExplosionRadius);

        }
    }


}
