/*
 * Runs a periodic beam weapon: MainOperation repeats ShootingBeam and then a cooldown wait while
 * the player has health. Each shot charges with particle effects, grows a box-shaped beam with
 * DOTween, holds it, then dissolves and resets it. During every phase the beam turns toward a yaw
 * taken from the player's movement direction. Enemies are hit through an ECS entity that Update
 * syncs to _scaler each frame, and through sweep box casts when the beam turns a lot in one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

public class FatBeam : ShipUpgrades
{
    [Header("FatBeam Specs")]
    
    [SerializeField] private float _baseCooldown = 5f;
    
    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f;
    /// <summary>
    /// Fraction of the deployed time spent growing the beam, its sound and its end effect to full
    /// size; for the rest of that time the beam holds at full size.
    /// </summary>
    [SerializeField] [Range(0f, 1f)] private float _deployingAnimationPercentage = 0.8f;
    
    /// <summary>
    /// When true, the beam aims 180 degrees away from the direction the player is moving.
    /// </summary>
    [SerializeField] private bool _antidiametricalTargeting = true;

    [Header("Evo Specs")] 
    [SerializeField] private float _evoDeployedDuration;
    [SerializeField] [Range(0f, 1f)] private float _evoDeployingAnimationPercentage;
    
    [Header("Mutation Specs")] 
    [SerializeField] private float _mutationThickness;
    [SerializeField] private Color _mutationColor;

    [Header("Basic Functionality Specs")]
    [SerializeField] private Transform _scaler;
    [SerializeField] private Transform _direction;
    [SerializeField] private ParticleSystem[] _prepVFXs;
    [SerializeField] private ProgressControlV3D _laserInitiator;
    [SerializeField] private LaserLineV3D _laserLengthController;
    [SerializeField] private EndPointEffectControllerV3D _endPointVFX;
    
    [SerializeField] private float _thickness;
    [SerializeField] private float _range;
    [SerializeField] private float _preparationDuration;
    [SerializeField] private float _deployedDuration;
    [SerializeField] private float _dissolveDuration;
    [SerializeField] private float _aimingRotationSpeed;
    
    [Header("Audio")]
    [SerializeField] private AudioSource LazerLoopSound;
    [SerializeField] private SoundFXEngineAudioClipData _preparing2;
    [SerializeField] private SoundFXEngineAudioClipLoopData LazerLoopSound2; 

    [Header("For Debugging")]
    [SerializeField] private float _currentCooldown;

    /// <summary>
    /// Loop volume factor that VolumeUp and VolumeDown ramp between 0 and 1; Update multiplies it
    /// into the audio source's volume.
    /// </summary>
    private float LazerVolumeDynamic;
    
    /// <summary>
    /// One DamageInfo shared by the ECS trigger, the sweep casts and the collider trigger.
    /// </summary>
    private DamageInfo _damageToEnemyOnImpact = new DamageInfo(1, true, WeaponId.FatBeam);
    /// <summary>
    /// Largest turn, in degrees per frame, that is left without sweep casts.
    /// </summary>
    private const float MIN_ACCEPTABLE_ANGLE = 5f;
    /// <summary>
    /// Enemies hit by this frame's sweep casts, so overlapping casts hit each one once.
    /// </summary>
    private readonly HashSet<Entity> _sweptThisFrame = new HashSet<Entity>();
    private ECSManualEntity _manualEntityRef;
    
    //Boolean Flags
    private bool _isShootingBeam;
    /// <summary>
    /// Set when an upgrade arrives mid-shot; MainOperation applies it after ShootingBeam returns.
    /// </summary>
    private bool _hasUpgradedDuringShooting;
    
    private Coroutine VolumeRoutine;
    
    public override void Initialize()
    {
        base.Initialize();

        _currentCooldown = _baseCooldown;

        // Zero scale keeps the beam invisible and gives the ECS box no size until the first shot.
        _scaler.localScale  = Vector3.zero;
        ToggleColliders(false);
        for (int i = 0; i < _prepVFXs.Length; i++)
        {
            _prepVFXs[i].GetComponent<Renderer>().material.SetColor("_FinalColor", _laserInitiator.finalColor);
        }
        
        // Hits come from an ECS entity built from the prefab library's FatBeam entry and bound to
        // this object, whose trigger events call OnTriggerEnterECS.
        _manualEntityRef = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.FatBeam);
        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;

        Destroy(_scaler.GetComponentInChildren<Collider>());
        Destroy(GetComponent<Rigidbody>());
        
        StartCoroutine(MainOperation());
    }

    public override void Mutate()
    {
        base.Mutate();
        
        for (int i = 0; i < _prepVFXs.Length; i++)
        {
            _prepVFXs[i].GetComponent<Renderer>().material.SetColor("_FinalColor", _mutationColor);
        }
        _thickness = _mutationThickness;
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        // Mid-shot, changing durations or restarting coroutines would cut the beam short, so the
        // level change waits for MainOperation to apply it after the shot.
        if (_isShootingBeam)
        {
            _hasUpgradedDuringShooting = true;

            return;
        }
        
        // Restarting the loop discards any remaining cooldown, so the next shot starts at once
        // with the new values.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());
    }

    private void Upgrade(int newLevel)
    {
        // The final level keeps the previous cooldown and instead switches to the evo deploy
        // duration and expansion fraction.
        if (newLevel == MaxUpgrades)
        {
            _deployedDuration = _evoDeployedDuration;
            _deployingAnimationPercentage = _evoDeployingAnimationPercentage;

            return;
        }
        
        // The cooldown falls linearly for each level above 1: base 5 with 5 percent at level 3
        // gives 5 × (1 − 0.05 × 2) = 4.5 seconds.
        _currentCooldown = _baseCooldown * (1f - _decreasePercentage_Cooldown * (newLevel - 1));
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Reports the per-level cooldown cut as a percentage, so 0.05 becomes 5.
        return new[] { _decreasePercentage_Cooldown * 100f };
    }

    public override void Disable()
    {
        StopAllCoroutines();

        if (_isShootingBeam)
        {
            // Only shrink the thickness; the coroutines that would reset the beam are stopped, so
            // scale X and length stay where they were. The stopped volume fade can't end the loop
            // sound, so it ends here.
            _scaler.DOScaleZ(0f, _dissolveDuration * 0.8f);
            _laserInitiator.always = false;
            LazerVolumeDynamic = 0f;
            LazerLoopSound.Stop();
        }
    }

    void Update()
    {
        LazerLoopSound.volume = LazerVolumeDynamic * GameSettings.Instance.Options.Audio.SoundVolume * Time.timeScale * LazerLoopSound2.ShootVolumeAdjuster;
        
        if (_manualEntityRef != null)
        {
            // The first child of _scaler is the hitbox object; the ECS entity copies its transform
            // and takes _scaler's scale as its box size, so tweens on _scaler resize the hitbox.
            Transform transformOfColliderObject = _scaler.GetChild(0);
            _manualEntityRef.SetTransformToEntity(transformOfColliderObject);
            ECSManagerRef.ResizeBoxCollider(_manualEntityRef.EntityRef, _scaler.localScale);
        }
    }
    
    private void OnTriggerEnterECS(Entity other)
    {
        if (!_manualEntityRef.EnemyShipExists(other))
        {
            return;
        }
        
        ECSManagerRef.DealDamageToShip(other, _damageToEnemyOnImpact);
    }

    private IEnumerator MainOperation()
    {
        PlayerHealth playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();

        // Health is only checked between cycles, so a shot that has started runs to its end unless
        // the coroutines are stopped.
        while (playerHealth.CurrentHealth > 0)
        {
            yield return StartCoroutine(ShootingBeam());
            
            if (_hasUpgradedDuringShooting)
            {
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringShooting = false;
            }

            yield return new WaitForSeconds(_currentCooldown);
        }    
    }

    private IEnumerator VolumeUp()
    {
        // VolumeRoutine still holds the previous fade when this body starts, because
        // StartCoroutine runs it up to its first yield before the caller stores the new handle.
        if (VolumeRoutine != null)
        {
            StopCoroutine(VolumeRoutine);
        }

        LazerLoopSound.Play();
        
        // The fade-in lasts as long as the beam's expansion: a deployed time of 2 s at 0.8 gives
        // 1.6 s, rising 0.625 per second.
        float goalTime = _deployedDuration * _deployingAnimationPercentage;
        float speed = 1f / goalTime;

        while (LazerVolumeDynamic < 1f)
        {
            LazerVolumeDynamic += Time.deltaTime * speed;
            yield return null;
        }

        // The last step can overshoot, so the factor is pinned to exactly 1.
        LazerVolumeDynamic = 1f;
    }
    
    private IEnumerator VolumeDown()
    {
        if (VolumeRoutine != null)
        {
            StopCoroutine(VolumeRoutine);
        }

        
        // Fades from the current level down to 0 over the dissolve time, then stops the loop
        // sound.
        float speed = 1f / _dissolveDuration;

        while (LazerVolumeDynamic > 0f)
        {
            LazerVolumeDynamic -= Time.deltaTime * speed;
            yield return null;
        }

        LazerVolumeDynamic = 0f;
        LazerLoopSound.Stop();
    }

    private IEnumerator ShootingBeam()
    {
        _isShootingBeam = true;
        
        for (int i = 0; i < _prepVFXs.Length; i++)
        {
            _prepVFXs[i].Play();
        }
        
     
        _preparing2.Play();
        
        yield return RotateTowardsPlayerDirectionForTime(_preparationDuration);
        
        for (int i = 0; i < _prepVFXs.Length; i++)
        {
            _prepVFXs[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
        
        // Deploy phase: the sound fades in, the colliders switch on and all parts grow linearly
        // over the same expansion time.
        VolumeRoutine = StartCoroutine(VolumeUp());
        
        if (IsMutated)
            _laserInitiator.finalColor = _mutationColor;

        ToggleColliders(true);
        
        float totalExpansionDuration = _deployedDuration * _deployingAnimationPercentage;

        _laserLengthController.GetComponent<Renderer>().material.SetFloat("_ShapeSize", _thickness);
        
        _laserInitiator.gameObject.SetActive(true);
        _laserInitiator.always = true;
        // Targets: the line grows to range − 1 and the end effect moves to range − 0.5, while
        // scale X reaches range and Z reaches thickness, with Y fixed at 3; range 20 gives a
        // 19-long line and a 20-long box.
        DOTween
            .To(() => _laserLengthController.maxLength, x => _laserLengthController.maxLength = x, _range - 1, totalExpansionDuration)
            .SetEase(Ease.Linear);
        _endPointVFX
            .transform
            .DOLocalMoveZ(_range - 0.5f, totalExpansionDuration)
            .SetEase(Ease.Linear);
        _scaler.localScale = Vector3.up * 3f;
        _scaler.DOScaleZ(_thickness, totalExpansionDuration).SetEase(Ease.Linear);  
        _scaler.DOScaleX(_range, totalExpansionDuration).SetEase(Ease.Linear);

        // Hold phase: the expansion time is part of the deployed duration, not added to it.
        yield return RotateTowardsPlayerDirectionForTime(_deployedDuration);
        
        _laserInitiator.always = false;

        // Dissolve phase: only the laser effect and the sound fade out. The scale stays full, so
        // the hitbox keeps hitting until it snaps to zero below.
        VolumeRoutine = StartCoroutine(VolumeDown());
        
        yield return RotateTowardsPlayerDirectionForTime(_dissolveDuration);

        // Puts every part back into its rest state for the next shot.
        _scaler.localScale = Vector3.zero;
        _laserLengthController.maxLength = 0f;
        _endPointVFX.transform.localPosition = Vector3.forward * 0.65f;
        _laserInitiator.gameObject.SetActive(false);
        
        ToggleColliders(false);
        
        _isShootingBeam = false;
    }

    private IEnumerator RotateTowardsPlayerDirectionForTime(float duration)
    {
        float timePassed = 0f;

        while (timePassed < duration)
        {
            // The target yaw is the signed angle about Y from world +X to the player's movement.
            // Moving along +Z gives −90, or 90 with antidiametrical targeting.
            float angleTowardsPlayerMovementInDegrees = Vector3.SignedAngle(Vector3.right, PlayerShipRef.DirectionMoving.normalized, Vector3.up);

            if (_antidiametricalTargeting)
            {
                angleTowardsPlayerMovementInDegrees += 180f;
            }
            
            
            Quaternion newRot = Quaternion.RotateTowards(_direction.rotation, Quaternion.Euler(0f, 
                angleTowardsPlayerMovementInDegrees, 0f), _aimingRotationSpeed * Time.deltaTime);
            
            // Sweeps run only while the beam's length, scale X, is above 0.5, so charge frames and
            // the reset beam cast nothing.
            if (_scaler.localScale.x > 0.5f)
            {
                float angleDif = Quaternion.Angle(newRot, _direction.rotation);
                if (angleDif > MIN_ACCEPTABLE_ANGLE)
                {
                    // floor(angle / 5) boxes are cast from the new rotation (t = 0) toward the old
                    // one: a 17° step gives 3 casts at t = 0, 1/3 and 2/3.
                    int numberOfSweepCasts = Mathf.FloorToInt(angleDif / MIN_ACCEPTABLE_ANGLE);
                    _sweptThisFrame.Clear();
                    for (int i = 0; i < numberOfSweepCasts; i++)
                    {
                        Quaternion newInbetweenRot = Quaternion.Lerp(newRot, _direction.rotation, i / (float)numberOfSweepCasts);
                        CastBoxColliderECS(newInbetweenRot);
                    }
                }    
            }
            
            
            _direction.rotation = newRot;
            
            yield return null;
            
            // Time is counted after the yield, and a zero duration runs no frame at all.
            timePassed += Time.deltaTime;
        }
    }

    private void CastBoxColliderECS(Quaternion rot)
    {
        // The half extents follow the beam's scale, with the thickness widened by 20 percent:
        // scale (20, 3, 2) gives (10, 1.5, 1.2).
        Vector3 halfExtents = new Vector3(_scaler.localScale.x, _scaler.localScale.y, 
            _scaler.localScale.z * 1.2f) * 0.5f;
        
        List<Entity> enemyShipEntitiesInBox = ECSManagerRef.GetAllEnemyShipsInBox(_scaler.GetChild(0).position, rot, halfExtents, float3.zero);

        for (int i = 0; i < enemyShipEntitiesInBox.Count; i++)
        {
            // Entities that no longer exist, or that an earlier cast already hit this frame, are
            // skipped.
            if (!ECSManagerRef.EnemyShipExists(enemyShipEntitiesInBox[i]) || !_sweptThisFrame.Add(enemyShipEntitiesInBox[i]))
            {
                continue;
            }
            
            ECSManagerRef.DealDamageToShip(enemyShipEntitiesInBox[i], _damageToEnemyOnImpact);
        }
    }
    
    private void ToggleColliders(bool isEnabled)
    {
        // Only active children are found, since includeInactive isn't passed.
        Collider[] colliders = GetComponentsInChildren<Collider>();

        foreach (Collider collider in colliders)
        {
            collider.enabled = isEnabled;
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        EnemyShip enemyShip = other.GetComponentInParent<EnemyShip>();

        if (enemyShip != null)
        {
            enemyShip.TakeDamage(_damageToEnemyOnImpact);
        }
    }
}
