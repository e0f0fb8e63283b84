/*
 * Gives the ship shield charges that absorb hits. It listens for the player-got-hit event, and
 * while a charge remains and the player is not invulnerable, it zeroes the hit's damage amount,
 * spends a charge and sets off an area explosion. A regeneration coroutine then restores one
 * charge per regeneration period, chaining itself until the maximum is reached. _regenIsRunning
 * keeps a second chain from starting, and _regenerating tracks the live link so that an upgrade
 * can stop it and restart with the shorter duration. At the maximum level each explosion also
 * grants invulnerability and a speed boost.
 */
using System.Collections;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;

public class BlastShield : ShipUpgrades
{
    [Header("Explosion Shield Specs")] 
    [SerializeField] private float _baseRegenerateDuration = 15f;
    [SerializeField] private float _radiusExplosion = 10f;
    
    [Header("Mutation Specs")]
    [SerializeField] private float _mutationExplosionRadius;
    
    [Header("Basic Functionality Specs")]
    [SerializeField] private int _maxShieldHealth;
    [SerializeField] private InterpolationTypeId _interpolationType;
    [SerializeField] private Transform _explosionVFX;
    [SerializeField] private Transform _shieldVFX;
    [SerializeField] private ParticleSystemRenderer _explosionSphereRenderer;
    
    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_RegenDuration = 0.05f;
    
    [Header("Audio")]
    [SerializeField] private AudioClip _shieldGained;
    [SerializeField] private AudioClip _explosion;
    
    [Header("For Debugging")] 
    [SerializeField] private float _currentRegenerationDuration;
    private int _healthCounter;
    private PlayerHealth _healthRef;
    private bool _regenIsRunning;
    private Coroutine _regenerating;

    public override void Initialize()
    {
        base.Initialize();
        Destroy(GetComponent<Rigidbody>());
        _currentRegenerationDuration = _baseRegenerateDuration;
        _healthCounter = _maxShieldHealth;
        _healthRef = PlayerShipRef.GetComponent<PlayerHealth>();
        GeometrySurvivorsEvents.Instance.OnPlayerGotHit.Add(DoDamageToShield);
        AudioManager.Instance.PlaySfx(_shieldGained);
    }

    private void LateUpdate()
    {
    }

    private void Update()
    {
        // The shield visual follows the ship's orientation scale only while a charge remains.
        if(_healthCounter > 0)
            _shieldVFX.localScale = PlayerShipRef.OrientationTransform.localScale;
    }

    public override void Mutate()
    {
        base.Mutate();
        _radiusExplosion = _mutationExplosionRadius;
        _explosionSphereRenderer.material.SetColor("_RampColorTint", PlayerShip.Instance.PrimaryMutatedColor);
        
        var particle = _shieldVFX.GetChild(0).GetChild(0).GetComponent<ParticleSystem>();
        var main = particle.main;
        main.startColor = PlayerShip.Instance.PrimaryMutatedColor;
        // Clear removes particles already emitted with the old color before the system restarts
        // with the mutated start color.
        particle.Clear();
        particle.Play();
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (_regenIsRunning) // in case we upgraded while regenerating with the regenerating, which reads the new times
        {
            StopCoroutine(_regenerating);
            _regenIsRunning = false;
            // A running regeneration means at least one charge is missing, so granting one here
            // keeps the counter at or below the maximum before the chain restarts with the new
            // duration.
            GainShield();
            Upgrade(newLevel);
            if(_healthCounter < _maxShieldHealth) //spawning regenlogic again with new upgrade numbers
                _regenerating = StartCoroutine(RegeneratingShield());
            return;
        }
        Upgrade(newLevel);
    }

    private void Upgrade(int newLevel)
    {
        // The max level keeps the previous duration; otherwise base 15 with 0.05 at level 3 gives
        // 15 * 0.9 = 13.5 seconds.
        if (newLevel == MaxUpgrades) return;
        _currentRegenerationDuration = _baseRegenerateDuration * (1f - _decreasePercentage_RegenDuration * (newLevel - 1));
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        return new[] { _decreasePercentage_RegenDuration * 100};
    }

    public override void Disable()
    {
        base.StopAllCoroutines();
        // Shrinks the explosion visual over 0.75 seconds only if it currently has a positive
        // scale.
        if(_explosionVFX.localScale.x > 0) _explosionVFX.DOScale(0, 0.75f); 
    }

    private void GainShield()
    {
        AudioManager.Instance.PlaySfx(_shieldGained);
        _healthCounter++;
        _shieldVFX.gameObject.SetActive(true);
        _shieldVFX.localScale = PlayerShipRef.OrientationTransform.localScale;
    }

    private DamageInfo _damageInfo = new DamageInfo(1, true, WeaponId.BlastShield);
    private void DoDamageToShield(DamageInfo dmg)
    {
        // Without a charge, or while the player is already invulnerable, the hit is left
        // unchanged.
        if (_healthCounter <= 0 || _healthRef.IsInvulnerable()) return;
        
        dmg.DamageAmount = 0;
        _healthCounter--;
        StartCoroutine(Exploding());
        if (!_regenIsRunning)
        {
            _regenerating = StartCoroutine(RegeneratingShield());
        }
    }

    private IEnumerator RegeneratingShield()
    {
        _regenIsRunning = true;
        float timePassed = 0;
        while (timePassed < _currentRegenerationDuration)
        {
            yield return null;
            timePassed += Time.deltaTime;
        }
        GainShield();
        // The first branch caps the counter. The second starts a fresh coroutine for the next
        // charge and exits with _regenIsRunning still true, so hits during the chain do not start
        // a parallel one.
        if (_healthCounter > _maxShieldHealth)
        {
            _healthCounter = _maxShieldHealth;
        }
        else if (_healthCounter < _maxShieldHealth)
        {
            // Reassigning _regenerating keeps it pointing at the live link of the chain, which is
            // the one OnUpgradedToLevel stops.
            _regenerating = StartCoroutine(RegeneratingShield());
            yield break;
        }
        _regenIsRunning = false;
    }

    private IEnumerator Exploding()
    {
        AudioManager.Instance.PlaySfx(_explosion);
        WorldCameraManager.Instance.CameraShakeForTime(0.4f, 3f);
        if (UpgradeLevel == MaxUpgrades) //invulnerable when max upgrade
        {
            _healthRef.StartCoroutine(_healthRef.BeingInvulnerableForTime(_healthRef.GetCurrentInvulnerabilityDuration(), true));
            PlayerShipRef.BoostSpeedForTime();
        }
        // The scale is the diameter: a radius of 10 gives a scale of 20.
        _explosionVFX.localScale = Vector3.one * _radiusExplosion*2;
        _explosionVFX.gameObject.SetActive(true);
        _explosionVFX.GetComponent<ParticleSystem>().Play();
        // The shield visual stays on only if charges remain after this hit.
        _shieldVFX.gameObject.SetActive(_healthCounter > 0);
        Explode();
        
        yield return new WaitForSeconds(1.5f);
        _explosionVFX.gameObject.SetActive(false);
    }

    private void Explode()
    {
        // Requests 1 damage for enemy ships within _radiusExplosion of this object's position.
        ECSManager.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(transform.position, _radiusExplosion, 1, true, WeaponId.BlastShield);
    }
}
