/*
 * On death, a generator ship stays in place with its meshes hidden and spawns a random number of
 * ships in a ring around itself, optionally waiting _delayBetweenSpawns between each. It then
 * pushes them all outward with an explosion force. Setting IgnoreProperty at any point stops both
 * the spawning loop and the push loop.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class Generator : SpecialProperty
{
    [SerializeField] int _min_NumberOfEnemiesToSpawn;
    [SerializeField] int _max_NumberOfEnemiesToSpawn;
    [SerializeField] float _min_SpawnDistance;
    [SerializeField] float _max_SpawnDistance;
    [SerializeField] float _delayBetweenSpawns;
    [SerializeField] float _standStillOnSpawnDuration;

    [Header("Appearing Explosion")]
    [SerializeField] float _explosionFrontOffset;
    [SerializeField] float _explosionForceMin;
    [SerializeField] float _explosionForceMax;
    [SerializeField] float _explosionRadius;

    [Header("Cached Refs")]
    [SerializeField] GameObject _shipOwnerPrefab;
    [SerializeField] GameObject[] _subShipPrefabs;

    public override IEnumerator DeathAnimation()
    {
        // Matches the grid color effect radius to the outermost spawn distance.
        GetComponentInParent<GridColorEffectManager>().Data.Radius = _max_SpawnDistance;

        GetComponentInParent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        
        foreach (var mesh in GetComponent<GeometrySurvivor_Subship>().Meshes)
           mesh.enabled = false; 


        // Integer Random.Range excludes the maximum, so a min of 2 and a max of 5 yields 2, 3 or 4
        // ships.
        int numberOfEnemiesToSpawn = Random.Range(_min_NumberOfEnemiesToSpawn, _max_NumberOfEnemiesToSpawn);

        var delay = new WaitForSeconds(_delayBetweenSpawns);
        EnemyShip[] enemies = new EnemyShip[numberOfEnemiesToSpawn];

        for (int i = 0; i < numberOfEnemiesToSpawn; i++)
        {
            if(IgnoreProperty)  //quit spawning
                break;  

            int randomIndex = Random.Range(0, _subShipPrefabs.Length);

            float dist = Random.Range(_min_SpawnDistance, _max_SpawnDistance);
            // Turns a vector of length dist about the vertical axis by a whole-degree angle, so
            // ships land on the horizontal plane between the two distances from the generator.
            Vector3 spawnpos = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.right * dist + transform.position;

            enemies[i] = Helpers.SpawnEnemyAtPos(_shipOwnerPrefab, _subShipPrefabs[randomIndex], spawnpos).GetComponent<EnemyShip>();
            enemies[i].StandStillOnSpawnDuration = _standStillOnSpawnDuration;

            if (_delayBetweenSpawns > 0)
                yield return delay;

        }

        // Waits one physics step so the newly spawned rigidbodies are in the simulation before
        // forces are added.
        yield return new WaitForFixedUpdate();
        foreach (var enemy in enemies)
        {
            if (IgnoreProperty)  //quit making them explode
                break;

            // The blast origin sits _explosionFrontOffset ahead of the generator, so ships are
            // pushed away from that point.
            enemy.RigidBodyRef.AddExplosionForce(Random.Range(_explosionForceMin, _explosionForceMax),
                transform.position + transform.forward *_explosionFrontOffset, _explosionRadius);
        }


    }
}
