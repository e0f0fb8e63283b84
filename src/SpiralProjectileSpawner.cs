/*
 * Upgrade that fires a SpiralProjectile from the ship's position every _cooldown seconds. Each
 * projectile gets the trail lifespan, projectile lifespan, player position and mutation flag, and
 * is parented under the ship's projectile holder. Levels lengthen the trail, the top level swaps
 * in the evolution projectile lifespan, and each upgrade resets the timer so a shot fires on the
 * next Update.
 */
using NaughtyAttributes;
using UnityEngine;

public class SpiralProjectileSpawner : ShipUpgrades
{
    [Header("Base Specs")]
    [SerializeField] private float _baseTrailLifeSpan = 1f;

    [Header("Upgrading Specs")] 
    [SerializeField] private float _increasePercentage_trailLifespan = 0.05f;
    
    [Header("Evo Specs")]
    [SerializeField] private float _evoProjectileLifespan;

    [Header("Mutation Specs")] 
    [SerializeField] private float _mutationSpeedMultiplier;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private float _cooldown;
    [SerializeField] private float _projectileLifespan;
    [SerializeField] private GameObject _trailPrefab;
    
    [Header("Audio")]
    [SerializeField] private AudioClip[] _shoot;

    [Header("For Debugging")]
    [SerializeField] private float _currentTrailLifeSpan;
    
    private float _timePassed;

    private SpiralProjectile _lastSpawnedProjectileRef;
    
    public override void Initialize()
    {
        base.Initialize();
        // Filling the timer makes the first shot fire on the next Update.
        _timePassed = _cooldown;
        _currentTrailLifeSpan = _baseTrailLifeSpan;
    }

    public override void Disable()
    {
        // Only the most recent projectile is held, so only that one is disabled here.
        if(_lastSpawnedProjectileRef!=null)
            _lastSpawnedProjectileRef.Disable();

        // Turning the component off stops Update, so no further shots spawn.
        enabled = false;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (newLevel == MaxUpgrades)
        {
            _projectileLifespan = _evoProjectileLifespan;
        }
     else
     {
         // Trail lifespan grows linearly: base 1 with 0.05 at level 5 gives 1 × (1 + 0.05 × 4) =
         // 1.2.
         _currentTrailLifeSpan = _baseTrailLifeSpan * (1 + _increasePercentage_trailLifespan * (newLevel - 1));
     }
     _timePassed = _cooldown;
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Percentage for the description text: 0.05 becomes 5.
        return new[] { _increasePercentage_trailLifespan * 100 };
    }

    void Update()
    {
        _timePassed += Time.deltaTime;
        if (_timePassed >= _cooldown)
        {
            _timePassed = 0f;
            _lastSpawnedProjectileRef = Instantiate(_trailPrefab, transform.position, Quaternion.identity).GetComponent<SpiralProjectile>();
            _lastSpawnedProjectileRef.TrailLifespan = _currentTrailLifeSpan;
            _lastSpawnedProjectileRef.LastPosPlayer = transform.position;
            _lastSpawnedProjectileRef.Lifespan = _projectileLifespan;
            _lastSpawnedProjectileRef.transform.SetParent(PlayerShip.Instance.ProjectileHolder);
            _lastSpawnedProjectileRef.IsMutated = IsMutated;
            // Only the first clip in _shoot is played.
            AudioManager.Instance.PlaySfx(_shoot[0]);
        }
    }
}
