/*
 * Throws boomerangs from the ship in a coroutine loop that runs while the player's health is above
 * zero. Each round throws one, waits until it is back, then waits the cooldown. At the maximum
 * level it throws a second boomerang as soon as the first starts returning, and it waits for the
 * second one to come back. Level-ups recompute the cooldown and restart the loop, so a fresh throw
 * happens immediately.
 */
using System.Collections;
using UnityEngine;

public class BoomerangSpawner : ShipUpgrades
{
    [Header("Mutation Specs")]
    [SerializeField] private Boomerang.Data _mutationSpecs;
    
    [Header("Boomerang Specs")] 
    [SerializeField] private float _baseCooldown = 5f;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private GameObject _boomerangPrefab;
    [SerializeField] private Boomerang.Data _startingSpecs;
    
    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f;
    
    [Header("For Debugging")] [SerializeField]
    private float _currentCooldown = 0.3f;
    
    public SoundFXEngineAudioClipData ReleaseBoomeranSFX;
    
    private Boomerang.Data _currentSpecs;
    
    public override void Initialize()
    {
        base.Initialize();
        // Initialize resets the specs, so a Mutate called before it would be overwritten.
        _currentSpecs = _startingSpecs;
        _currentCooldown = _baseCooldown;
        StartCoroutine(MainOperation());
    }
    
    public override void Mutate()
    {
        base.Mutate();
        // Mutation replaces the whole spec set that later throws receive.
        _currentSpecs = _mutationSpecs;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        Upgrade(newLevel);
        StopAllCoroutines(); //stops shoot coroutine
        StartCoroutine(MainOperation());
    }

    private void Upgrade(int newLevel)
    {
        if (newLevel == MaxUpgrades) return;
        // Level 4 with base 5 and 0.05 gives 5 * 0.85 = 4.25 seconds; the max level keeps the
        // previous cooldown.
        _currentCooldown = _baseCooldown * (1f - _decreasePercentage_Cooldown * (newLevel - 1));
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        return new[] { _decreasePercentage_Cooldown * 100};
    }

    private IEnumerator MainOperation()
    {
        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        // Health is checked only at the top of each round, so a round that is in progress finishes
        // its waits first.
        while (playerHealth.CurrentHealth > 0)
        {
            if (UpgradeLevel == MaxUpgrades)
            {
                var boomerang = ShootBoomerang();
                yield return new WaitUntil(boomerang.IsReturningToPlayer);
                var boomerang2 = ShootBoomerang();
                yield return new WaitUntil(boomerang2.HasReturnedToPlayer);
            }
            else
            {
                var boomerang = ShootBoomerang();
                yield return new WaitUntil(boomerang.HasReturnedToPlayer);
            }
            yield return new WaitForSeconds(_currentCooldown);
        }
    }

    private Boomerang ShootBoomerang()
    {
        ReleaseBoomeranSFX.Play();
        var boomerang = Instantiate(_boomerangPrefab, transform.position, Quaternion.identity).GetComponent<Boomerang>();
        boomerang.transform.SetParent(PlayerShipRef.ProjectileHolder);
        boomerang.Specs = _currentSpecs;
        return boomerang;
    }

    public override void Disable()
    {
        StopAllCoroutines();
    }
}
