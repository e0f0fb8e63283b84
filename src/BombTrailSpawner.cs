/*
 * Drops a timed bomb at the ship's position each cooldown from Update and parents it under the
 * projectile holder. Each bomb is given the explosion radius, the fuse time and the mutation flag.
 * Each drop plays a release sound and starts a coroutine that plays the explosion sound once the
 * fuse time has passed.
 */
using System.Collections;
using UnityEngine;

public class BombTrailSpawner : ShipUpgrades
{
    [Header("Explosive Trail Specs")] 
    [SerializeField] private float _baseCooldown = 5f;
    
    [Header("Evo Specs")]
    [SerializeField] private float _evoExplosionRadius;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private GameObject _trailPrefab;
    [SerializeField] private float _explosionRadius;
    [SerializeField] private float _timeUntilDetonation;

    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f;
    
    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData Explosion;
    [SerializeField] private SoundFXEngineAudioClipData BombDropped;

    [Header("For Debugging")] [SerializeField]
    private float _currentCooldown;
    private float _timePassed;

    public override void Initialize()
    {
        base.Initialize();
        _currentCooldown = _baseCooldown;
        // Starting the timer at the cooldown makes the first Update drop a bomb at once.
        _timePassed = _currentCooldown;
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (newLevel == MaxUpgrades)
        {
            _explosionRadius = _evoExplosionRadius;
        }
        else
        {
            // Base 5 with 0.05 at level 2 gives 5 * 0.95 = 4.75 seconds. The max level only
            // enlarges the explosion radius and keeps the previous cooldown.
            _currentCooldown = _baseCooldown * (1f - _decreasePercentage_Cooldown * (newLevel - 1));
        }
        _timePassed = _currentCooldown;    //so that dropping starts right away
    }
    
    public override float[] GetNumbersForDetailsDescription()
    {
        return new[] { _decreasePercentage_Cooldown * 100};
    }

    private void Update()
    {
        _timePassed += Time.deltaTime;
        if (_timePassed >= _currentCooldown)
        {
            _timePassed = 0f;
            var trailPosition = transform.position;
            var bomb = Instantiate(_trailPrefab, trailPosition, Quaternion.identity).GetComponent<TimerBomb>();
            bomb.SetSpecs(_explosionRadius, _timeUntilDetonation, IsMutated);
            bomb.transform.SetParent(PlayerShipRef.ProjectileHolder);
            BombDropped.Play();
            StartCoroutine(PlayDelayed());
        }
    }

    private IEnumerator PlayDelayed()
    {
        // The wait is built from _timeUntilDetonation at drop time, which is the same fuse value
        // passed to that bomb.
        yield return new WaitForSeconds(_timeUntilDetonation);
        Explosion.Play();
    }
}
