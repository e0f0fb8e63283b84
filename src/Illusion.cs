/*
 * Every cooldown, spawns a copy of the player prefab three units to the right of this object. The
 * copy gets clones of the player's current upgrades, except those whose ID matches an entry in
 * _uncopiables, and it is destroyed after the duration. The copy takes no input and its collider
 * is off. The cycle repeats while the player's health is above zero, which is checked before each
 * wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Illusion : ShipUpgrades
{
    [Header("Illusioning Specs")]
    [SerializeField] private float _baseCooldown = 5f;
    [SerializeField] private float _baseDuration = 2f;
    
    [Header("Illusion")] 
    [SerializeField] private ShipUpgrades[] _uncopiables;

    [Header("Cached Refs")]
    [SerializeField] private GameObject _playerPrefab;

    private float _currentCooldown;
    private float _currentDuration;
    
    private DamageInfo damageToEnemyOnImpact = new DamageInfo(100, true, "QuadLaserRotator");

    public override void Initialize()
    {
        base.Initialize();
        
        _currentCooldown = _baseCooldown;
        _currentDuration = _baseDuration;
        
        StartCoroutine(MainOperation());
    }

    private IEnumerator MainOperation()
    {
        PlayerHealth playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();

        while (playerHealth.CurrentHealth > 0)
        {
            // The first illusion appears only after a full cooldown.
            yield return new WaitForSeconds(_currentCooldown);
            yield return StartCoroutine(Illusioning());     
        }    
    }

    private IEnumerator Illusioning()
    {
        GameObject illusion = Instantiate(_playerPrefab, transform.position + Vector3.right * 3f, Quaternion.identity);
        illusion.name = "Illusion";
        
        List<ShipUpgrades> upgradesHeldByPlayer = PlayerShipRef.GetComponent<PlayerUpgradesHandler>().CurrentShipUpgrades;

        // Each held upgrade is compared by ID against the whole uncopiable list; one match is
        // enough to exclude it.
        for (int z = 0; z < upgradesHeldByPlayer.Count; z++)
        {
            bool isAllowed = true; 
            
            for (int i = 0; i < _uncopiables.Length; i++)
            {
                if (_uncopiables[i].ID == upgradesHeldByPlayer[z].ID)
                {
                    isAllowed = false;
                    break;
                }
            }
            
            if(isAllowed)
            {
                CreateUpgrade(illusion, upgradesHeldByPlayer[z]);
            }
        }
        
        
        illusion.GetComponent<PlayerShip>().AcceptInput = false;
        illusion.GetComponent<Collider>().enabled = false;
        
        yield return new WaitForSeconds(_currentDuration);
        Destroy(illusion);
    }

    private void CreateUpgrade(GameObject illusion, ShipUpgrades upgrade)
    {
        // Clones are parented to the illusion and centered on it, so they follow the copy and are
        // destroyed along with it.
        GameObject clonedUpgrade = Instantiate(upgrade.gameObject, Vector3.zero, Quaternion.identity, illusion.transform);
        clonedUpgrade.transform.localPosition = Vector3.zero;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
