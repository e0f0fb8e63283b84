/*
 * Drops a black hole prefab at the ship's position on a repeating timer from Update. Each one gets
 * the current specs and is parented under the ship's projectile holder. Initialize must run first:
 * it resets the specs and sets the timer so that the first drop happens on the first frame. Mutate
 * and level-ups edit the stored specs or cooldown, so they only shape black holes spawned after
 * the change.
 */
using DG.Tweening;
using Unity.Entities;
using UnityEngine;

public class BlackHoleSpawner : ShipUpgrades
{
    [SerializeField] private float _baseCooldown = 5f;
    
    [Header("Evo Specs")]
    [SerializeField] private float _evoRadius;
    
    [Header("Mutation Specs")]
    [SerializeField] private float _mutationLifespan;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private GameObject _trailPrefab;
    [SerializeField] private BlackHole.Data _specs;
    
    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f;
    
    [Header("Audio")]
    [SerializeField] private AudioClip _blackHoleDropped;

    [Header("For Debugging")] [SerializeField]
    private float _currentCooldown;
    private float _timePassed;
    private BlackHole.Data _currentSpecs;
    /// <summary>
    /// Holds only the most recent black hole, because each spawn overwrites it, so Disable stops
    /// and shrinks just that one.
    /// </summary>
    private BlackHole _blackHoleRef;

    public override void Initialize()
    {
        base.Initialize();
        _currentCooldown = _baseCooldown;
        _timePassed = _currentCooldown;
        // Resetting the specs here means a Mutate or level-up applied before Initialize would be
        // overwritten.
        _currentSpecs = _specs;
    }

    public override void Disable()
    {
        if (_blackHoleRef != null)
        {
            _blackHoleRef.StopAllCoroutines();
            
            if(DOTween.IsTweening("BlackholeScaling")) DOTween.Kill("BlackholeScaling");
            _blackHoleRef.transform.DOScale(0f, VictoryManager.Instance.DisableUpgradeDuration);
        }
    }

    public override void Mutate()
    {
        base.Mutate();
        _currentSpecs.Lifespan = _mutationLifespan;
        _currentSpecs.ApplyMutationColor = true;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (newLevel == MaxUpgrades)
        {
            _currentSpecs.MaxRadius_GravityField = _evoRadius;
            return;
        }
        // Level 1 keeps the base cooldown; with base 5 and 0.05, level 3 gives 5 * (1 - 0.1) = 4.5
        // seconds. The max level returns early and keeps the previous level's cooldown while
        // widening the gravity field.
        _currentCooldown = _baseCooldown * (1f - _decreasePercentage_Cooldown * (newLevel - 1));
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
            _blackHoleRef = Instantiate(_trailPrefab, trailPosition, Quaternion.identity).GetComponent<BlackHole>();
            _blackHoleRef.Specs = _currentSpecs;
            _blackHoleRef.transform.SetParent(PlayerShipRef.ProjectileHolder);
            AudioManager.Instance.PlaySfx(_blackHoleDropped);
        }
    }
}
