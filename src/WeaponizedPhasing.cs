/*
 * Periodic phasing for the player ship. MainOperation waits until the ship is not already
 * invulnerable, runs Phasing, applies any level-up that arrived during it, then waits _cooldown
 * seconds, repeating while health is above zero. Phasing creates a damaging trigger entity and a
 * world-collision entity, switches the ship's collision filter and layer, makes it
 * hidden-invulnerable, and blends colour, speed, size and collider radius to phased values; it
 * then holds, flickers colours while size and radius tween back, and calls EndPhase. Tweens use
 * gameObject.name as their id so Disable can kill them.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using DG.Tweening;

public class WeaponizedPhasing : ShipUpgrades
{
    [Header("Phasing Specs")]
    [SerializeField] private float _basePhasingDuration = 5f;

    [Header("Upgrading Specs")]
    [SerializeField] private float _increasePercentage_PhasingDuration = 0.05f;   

    [Header("Evo Specs")]
    [SerializeField] private float _evoShipSizeWhilePhased;

    [Header("Mutation Specs")]
    [SerializeField] private float _mutationSpeedMuItiplierWhilePhased;

    [Header("Basic Functionality Specs")]
    [SerializeField] private float _cooldown = 45f;
    [SerializeField] private float _trembleInterval = 0.1f;
    [SerializeField] private Transform _center;
    [SerializeField] private ParticleSystem _speedingVfx;
    [SerializeField] private Color _phasedMutatedColor;
    [SerializeField] private float _playerShipSizeWhilePhased;
    [SerializeField] private float _playerSpeedModifierWhilePhased;
    [SerializeField] private float _preExpireDuration;
    [SerializeField] private float _damageEnemyDelay;
    [SerializeField] private Color _phasedColor;
    private Color _originalColor;
    private Color _originalEmmisiveColor;
    private float _originalSpeed;
    private Vector3 _originalScale;
    [SerializeField] private float _startingPhasingColliderRadius;
    /// <summary>
    /// Scale handed to both ECS entities each frame, moving between _startingPhasingColliderRadius
    /// and that times _playerShipSizeWhilePhased.
    /// </summary>
    private float _phaseColliderRadius;
    private ECSManualEntity ManualEntityForTriggerDestruction;
    private ECSManualEntity ManualEntityForWorldCollision;

    private DamageInfo _damageToEnemy = new DamageInfo(1, true, WeaponId.Phasing);
    /// <summary>
    /// Length of the blend into the phased state; it is part of _currentPhasingDuration, not added
    /// to it.
    /// </summary>
    private float _becamingPhasedDuration = 0.5f;

    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData _activating2;
    [SerializeField] private SoundFXEngineAudioClipData _deactivating2;

    [Header("For Debugging")]
    [SerializeField] private float _currentPhasingDuration;
    private bool _isPhasing;
    private bool _hasUpradedDuringPhasing;


    public override void Initialize()
    {
        base.Initialize();

        _currentPhasingDuration = _basePhasingDuration;

        // Only the first renderer is read; its colour and emission are later restored on every
        // renderer in ModelRenderers.
        _originalColor = PlayerShipRef.ModelRenderers[0].material.color;
        _originalEmmisiveColor = PlayerShipRef.ModelRenderers[0].materials[0].GetColor("_EmissionColor");
        // Captured once, so each EndPhase sets speed back to the value read in Initialize.
        _originalSpeed = PlayerShipRef.MovementSpeed;
        _originalScale = PlayerShipRef.OrientationTransform.localScale;
        _phaseColliderRadius = _startingPhasingColliderRadius;
        
        StartCoroutine(MainOperation());
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        if (_isPhasing == true)
        {
            _hasUpradedDuringPhasing = true;
            return;
        }

        // Restarting means the next phase begins as soon as the ship is not invulnerable, without
        // waiting out the cooldown.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());
    }

    private void Upgrade(int newLevel)
    {
        if (newLevel == MaxUpgrades)
        {
            _playerShipSizeWhilePhased = _evoShipSizeWhilePhased;           
        }
        else
        {
            // For base 5, 5 percent and level 4 the phase lasts 5 × 1.15 = 5.75 seconds; the final
            // level only enlarges the phased ship and keeps the previous duration.
            _currentPhasingDuration = _basePhasingDuration * (1 + (_increasePercentage_PhasingDuration * (newLevel - 1)));
        }
    }

    public override float[] GetNumbersForDetailsDescription()
    {            
        return new float[] { _increasePercentage_PhasingDuration * 100 };
    }

    public override void Disable()
    {
        StopAllCoroutines();

        // A phase cut short gives the ship back what the end of Phasing restores.
        if (_isPhasing == true)
        {
            DOTween.Kill(gameObject.name);
            _speedingVfx.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            EndPhase();
        }
    }

    private System.Collections.IEnumerator MainOperation()
    {
        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();

        while (playerHealth.CurrentHealth > 0)
        {
            // IsInvulnerable is passed as the predicate, so a phase does not start while another
            // source keeps the ship invulnerable.
            yield return new WaitWhile(PlayerShipRef.GetComponent<PlayerHealth>().IsInvulnerable);
            yield return StartCoroutine(Phasing());          

            if (_hasUpradedDuringPhasing == true)
            {
                Upgrade(UpgradeLevel);
                _hasUpradedDuringPhasing = false;
            }

            yield return new WaitForSeconds(_cooldown);
        }
    }

    private void Update()
    {
        if (ManualEntityForTriggerDestruction != null)
        {
            // Both entities are created together in Phasing and cleared together in EndPhase, so
            // checking one covers both.
            ManualEntityForTriggerDestruction.SetPositionRotationScale(transform.position, transform.rotation, _phaseColliderRadius);
            ManualEntityForWorldCollision.SetPositionRotationScale(transform.position, transform.rotation, _phaseColliderRadius);
        }
    }

    private System.Collections.IEnumerator Phasing()
    {
        _isPhasing = true;

        ManualEntityForTriggerDestruction = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Phasing);
        ManualEntityForTriggerDestruction.SetTransformToEntity(transform);
        ManualEntityForTriggerDestruction.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;

        ManualEntityForWorldCollision = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.PhasingCollision);
        ManualEntityForWorldCollision.SetTransformToEntity(transform);

        // The phased filter and the Phasing layer are swapped back by EndPhase.
        PlayerShipRef.ManualEntityRef.SetCollisionFilter(SingletonMonoBehaviour<ECSManager>.Instance.PlayerShipPhased_CollisionFilter);
        PlayerShipRef.gameObject.layer = LayerMask.NameToLayer("Phasing");
        // This is a counter rather than a flag so that overlapping invulnerability sources stack.
        // The matching decrement is at the end of Phasing, or in Disable when a phase is cut short.
        PlayerShipRef.GetComponent<PlayerHealth>().HiddenInvulnerabilityCounter++;
        _activating2.Play();

        var phasedColor = IsMutated ? _phasedMutatedColor : _phasedColor;
        yield return StartCoroutine(PlayerShipBecomingPhased(_becamingPhasedDuration, phasedColor));

        // Time left after the blend-in and the flicker; with 5, 1 and 0.5 seconds the ship holds
        // full size for 3.5 seconds.
        var fullSizeDuration = _currentPhasingDuration - _preExpireDuration - _becamingPhasedDuration;
        if (IsMutated == true)
        {
            // Mutated phase: the centre grows and turns every frame to face the ship's direction
            // of travel, with the speed trail shown only while moving.
            _center.localScale = Vector3.one * _playerShipSizeWhilePhased;
            _speedingVfx.Play();

            float timePassed = 0;          
            while (timePassed < fullSizeDuration)
            {
                var velocity = SingletonMonoBehaviour<PlayerShip>.Instance.ManualEntityRef.GetVelocity().normalized;
                _center.rotation = Quaternion.LookRotation(velocity);

                if (velocity == Vector3.zero)
                {
                    _speedingVfx.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (_speedingVfx.isEmitting == false && velocity != Vector3.zero)
                {
                    _speedingVfx.Play();
                }

                yield return null;
                // Time is added after the yield, so the loop counts frame time since the hold
                // began.
                timePassed += Time.deltaTime;
            }

            _speedingVfx.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }
        else
        {
            yield return new WaitForSeconds(fullSizeDuration);
        }

        _deactivating2.Play();

        // Scale and collider radius tween back over the flicker period, tagged so Disable can kill
        // them.
        PlayerShipRef.OrientationTransform.DOScale(_originalScale, _preExpireDuration).SetEase(Ease.InSine).SetId(gameObject.name);
        DOTween.To(() => _phaseColliderRadius, x => _phaseColliderRadius = x, _startingPhasingColliderRadius, _preExpireDuration).SetId(gameObject.name);

        float preExpireTimePassed = 0;
        bool trembleFlag = false;
        // Starts on the phased colour and alternates every _trembleInterval; EndPhase then settles
        // on the original colours.
        while (preExpireTimePassed < _preExpireDuration)
        {
            if (trembleFlag == true)
            {
                Helpers.SetColor(PlayerShipRef.ModelRenderers, _originalColor, _originalEmmisiveColor);
            }
            else
            {
                Helpers.SetColor(PlayerShipRef.ModelRenderers, phasedColor, phasedColor);
            }

            yield return new WaitForSeconds(_trembleInterval);

            trembleFlag = !trembleFlag;
            preExpireTimePassed += _trembleInterval;
        }

        EndPhase();
    }

    /// <summary>
    /// Gives the ship back what a phase took: scale, vulnerability, colours, speed, layer and
    /// collision filter, and destroys the phase's two helper entities.
    /// </summary>
    private void EndPhase()
    {
        PlayerShipRef.OrientationTransform.localScale = _originalScale;

        PlayerShipRef.GetComponent<PlayerHealth>().HiddenInvulnerabilityCounter--;
        Helpers.SetColor(PlayerShipRef.ModelRenderers, _originalColor, _originalEmmisiveColor);
        PlayerShipRef.MovementSpeed = _originalSpeed;
        PlayerShipRef.gameObject.layer = LayerMask.NameToLayer("Player");

        ManualEntityForTriggerDestruction.Destroy();
        ManualEntityForTriggerDestruction = null;

        ManualEntityForWorldCollision.Destroy();
        ManualEntityForWorldCollision = null;

        PlayerShipRef.ManualEntityRef.SetCollisionFilter(SingletonMonoBehaviour<ECSManager>.Instance.PlayerShip_CollisionFilter);
        _isPhasing = false;
    }

    private void OnTriggerEnterECS(Entity other)
    {
        // Damages any enemy ship entity that enters the phase trigger, with no delay.
        if (ManualEntityForTriggerDestruction.EnemyShipExists(other) == false) return;

        ECSManagerRef.DealDamageToShip(other, _damageToEnemy);
    }

    private void OnTriggerEnter(Collider other)
    {
        var enemyShipRef = other.GetComponentInParent<EnemyShip>();

        // Physics-trigger path: only while phasing, and the damage goes through DamageAfterTime.
        if (enemyShipRef != null && _isPhasing == true)
        {
            StartCoroutine(DamageAfterTime(enemyShipRef));
        }
    }

    private System.Collections.IEnumerator DamageAfterTime(EnemyShip enemy)
    {
        // With a nonzero delay the enemy is made untargetable and tinted white first; with zero it
        // is damaged in the same frame.
        if (_damageEnemyDelay != 0)
        {
            enemy.CanBeTargeted = false;
            enemy.SubshipRef.ApplyColorOnMeshes(Color.white);
            yield return new WaitForSeconds(_damageEnemyDelay);
        }

        // Unity's null check is true for a destroyed EnemyShip, so an enemy removed during the
        // delay takes no damage.
        if (enemy != null)
        {
            enemy.TakeDamage(_damageToEnemy);
        }
    }

    private System.Collections.IEnumerator PlayerShipBecomingPhased(float duration, Color endingColor)
    {
        PlayerShipRef.OrientationTransform.DOScale(_playerShipSizeWhilePhased, duration).SetEase(Ease.Linear).SetId(gameObject.name);

        var movementMultiplier = IsMutated ? _mutationSpeedMuItiplierWhilePhased : _playerSpeedModifierWhilePhased;
        // The target is based on the current speed, while the blend starts from _originalSpeed;
        // for example speed 10 and multiplier 1.5 blend from 10 to 15.
        var targetSpeed = PlayerShipRef.MovementSpeed * movementMultiplier;

        float timePassed = 0;
        while (timePassed < duration)
        {
            var c = Interpolations.GetValue(_originalColor, endingColor, InterpolationTypeId.Linear, 0, duration, timePassed);
            Helpers.SetColor(PlayerShipRef.ModelRenderers, c, c);

            PlayerShipRef.MovementSpeed = Interpolations.GetValue(_originalSpeed, targetSpeed, InterpolationTypeId.Linear, 0, duration, timePassed);

            // Radius grows in step with the ship; a starting radius of 1 and phased size 1.5 blend
            // from 1 to 1.5.
            _phaseColliderRadius = Interpolations.GetValue(_startingPhasingColliderRadius, _startingPhasingColliderRadius * _playerShipSizeWhilePhased, InterpolationTypeId.Linear, 0, duration, timePassed);

            yield return null;
            timePassed += Time.deltaTime;
        }

        // Snaps to the end values, since the last frame's timePassed usually stops short of
        // duration.
        PlayerShipRef.MovementSpeed = targetSpeed;
        _phaseColliderRadius = _startingPhasingColliderRadius * _playerShipSizeWhilePhased;
    }
}
