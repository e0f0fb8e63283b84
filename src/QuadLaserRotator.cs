/*
 * Sweeps a set of laser beams around the player ship on a timer and damages enemy ships they touch
 * through ECS trigger entities. Initialize builds one trigger entity per beam scaler, hooks
 * OnTriggerEnterECS, destroys the GameObject's Rigidbody and beam colliders, and starts
 * MainOperation. Each cycle, RotatingLaserBeams extends the beams, tweens _rotator from the
 * starting to the target rotation, then retracts them. Meanwhile Update copies each beam's pose
 * and scale into its entity every frame. _isRotatingLasers is shared by the sweep, the offset
 * coroutine, and the upgrade and mutation hooks, which hold their changes until the sweep ends.
 */
using System.Collections;
using Unity.Entities;
using Unity.Transforms;
using DG.Tweening;
using UnityEngine;

public class QuadLaserRotator : ShipUpgrades
  { 
    /// <summary>
    /// _baseRange is the beam length at level 1; Upgrade scales it into _currentRange.
    /// </summary>
    [Header("QuadLaserRotator Specs")]
    [SerializeField] float _baseRange = 5;

    [Space(10), Header("Upgrading Specs")]
    [SerializeField] float _increasePercentage_Range = 0.05f;

    /// <summary>
    /// _evoTargetRotation replaces _targetRotation at the max level, changing how far each sweep
    /// turns.
    /// </summary>
    [Space(10), Header("Evo Specs")]
    [SerializeField] Vector3 _evoTargetRotation;

    [Space(10), Header("Mutation Specs")]
    [SerializeField] Color _mutatedColor;
    /// <summary>
    /// Assigned to every saber's laser gradient on mutation.
    /// </summary>
    [SerializeField] Gradient _mutationGradient;

    [Space(10), Header("Basic Functionality Specs")]
    [SerializeField] float _cooldown;
    [SerializeField] float _rotatingDuration;
    /// <summary>
    /// Seconds the sabers stay active at near-zero length before the beams extend.
    /// </summary>
    [SerializeField] float _preparationDuration = .6f;
    /// <summary>
    /// Retract time after each sweep; also the loop sound's fade-out time.
    /// </summary>
    [SerializeField] float _dissolveDuration = .1f;
    [SerializeField] float _thickness = 0.35f;
    [SerializeField] Vector3 _startingRotation;
    [SerializeField] Vector3 _targetRotation;
    /// <summary>
    /// Multiplier applied once in Initialize to the sabers' and beam scalers' local positions.
    /// </summary>
    [SerializeField] float _lasersOffset = 1.7f;
    [SerializeField] Transform[] _beamScalers;
    [SerializeField] ParticleSystem[] _beamPrepVFXs;
    [SerializeField] ProgressControlV3D[] _laserInitiators;
    [SerializeField] LaserLineV3D[] _laserLengthControllers;
    [SerializeField] Transform[] _endPointVFXs; 
    [SerializeField] Quaranix_Laser_CustomController[] _lightSabers;
    /// <summary>
    /// Damage dealt to each enemy hit, by either trigger path.
    /// </summary>
    DamageInfo _damageToEnemyOnImpact = new DamageInfo(1, true, WeaponId.QuadLazer);
    [SerializeField] Transform _rotator;

    [SerializeField] AudioSource LazerLoopSound;
    [Header("Audio")]
    [SerializeField] AudioClip _activation;

    /// <summary>
    /// Fade factor from 0 to 1, driven by VolumeUp and VolumeDown and folded into the loop volume
    /// every frame.
    /// </summary>
    float LazerVolumeDynamic;
    [SerializeField] SoundFXEngineAudioClipData LazerLoopSound2;

    [Space(10), Header("For Debugging")]
    [SerializeField] float _currentRange;
    private Collider[] _laserColliders;
    private bool _isRotatingLasers;
    private bool _hasUpgradedDuringRotatingLasers;
    private bool _hasMutatedDuringRotatingLasers;
    /// <summary>
    /// One ECS entity per beam scaler; its box collider raises the trigger events.
    /// </summary>
    private ECSManualEntity[] TriggerBeams;

    private bool _isFirstTime = true;

    /// <summary>
    /// Fixed at four entries and filled once per saber, so there can be at most four sabers, and no
    /// more sabers than beam scalers.
    /// </summary>
    private Vector3[] _baseLaserLocalPositions = new Vector3[4];
    private float UpdateLazerCollisionEvery = 1/30f;
    public override void Initialize()
    {
        base.Initialize();
        _currentRange = _baseRange;

        _laserColliders = new Collider[_beamScalers.Length];

        TriggerBeams = new ECSManualEntity[_beamScalers.Length];
        for (int i = 0; i < _beamScalers.Length; i++)
        {
            // Each beam gets its own entity from the shared QuadLazer prefab, bound to this
            // GameObject so its trigger events reach OnTriggerEnterECS.
            TriggerBeams[i] = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.QuadLazer);
            TriggerBeams[i].Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;
            // Collected before the loop below destroys them.
            _laserColliders[i] = _beamScalers[i].GetComponentInChildren<Collider>();
        }

        for (int i = 0; i < _lightSabers.Length; i++)
        {
            _lightSabers[i].gameObject.SetActive(false);
            // Scaled once here; AdjustingLasersOffset later measures from these scaled positions.
            _lightSabers[i].transform.localPosition *= _lasersOffset;

            _beamScalers[i].localPosition *= _lasersOffset;
            _baseLaserLocalPositions[i] = _beamScalers[i].localPosition;
        }

        // Destroy takes effect at the end of the frame, after which Unity's overloaded null check
        // reports the stored colliders as null, so the sweep's enable and disable steps skip them.
        Destroy(GetComponent<Rigidbody>());
        for (int i = 0; i < _beamScalers.Length; i++)
        {
            Destroy(_beamScalers[i].GetComponentInChildren<Collider>());
        }

        StartCoroutine(MainOperation());
    }
    float Timer;
    private void Update()
    {
        // Multiplying by Time.timeScale silences the loop when timeScale is 0; LazerVolumeDynamic
        // supplies the fade.
        LazerLoopSound.volume = LazerVolumeDynamic * SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolume * Time.timeScale * LazerLoopSound2.ShootVolumeAdjuster;
        for (int i = 0; i < _beamScalers.Length; i++)
        {
            // Copies the first child's world pose into the entity each frame, so the ECS collider
            // follows the tweened beam.
            var localTransform = new LocalTransform();
            localTransform.Position = _beamScalers[i].GetChild(0).position;
            localTransform.Rotation = _beamScalers[i].GetChild(0).rotation;
            localTransform.Scale = 1;

            TriggerBeams[i].CachedEntityManager.SetComponentData<LocalTransform>(TriggerBeams[i].EntityRef, localTransform);

            // The collider takes the scaler's local scale with depth doubled, e.g. (5, 1, 0.35)
            // becomes (5, 1, 0.7).
            ECSManagerRef.ResizeBoxCollider(TriggerBeams[i].EntityRef, (Unity.Mathematics.float3)_beamScalers[i].transform.localScale * new Unity.Mathematics.float3(1, 1, 2));
        }
    }
    void OnTriggerEnterECS(Entity other)
    {
        // Ignores any entity that is not an existing enemy ship.
        if (!ECSManagerRef.EnemyShipExists(other))
        {
            return;
        }

        ECSManagerRef.DealDamageToShip(other, _damageToEnemyOnImpact);
    }

    public override void Mutate()
    {
       base.Mutate();
        // During a sweep the colour swap waits for MainOperation. IsMutated is already set by
        // base, so the yoyo sweep starts with the next sweep, whose tween is built after this.
        if (_isRotatingLasers)
        {
            _hasMutatedDuringRotatingLasers = true;
            return; 
        }

        ChangeToMutatedColor();
    }
    void ChangeToMutatedColor()
    {
        for (int i = 0; i < _lightSabers.Length; i++)
        {
            _lightSabers[i].Laser.colorGradient = _mutationGradient;
           
        }
    }
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        // Deferred like mutation: MainOperation applies the stored UpgradeLevel after the current
        // sweep.
        if (_isRotatingLasers)
        {
            _hasUpgradedDuringRotatingLasers = true;
            return;
        }

        // Restarting skips any remaining cooldown, and the new MainOperation begins a sweep at
        // once.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());
    }
    void Upgrade(int newLevel)
    {
        // At the max level the range uses newLevel - 2, keeping the previous level's value: base
        // 5, 0.05, max 5 gives 5 * 1.15 = 5.75, the same as level 4. Only the sweep rotation
        // changes.
        if(newLevel == MaxUpgrades)
        {
            _targetRotation = _evoTargetRotation;
            _currentRange = _baseRange * (1 + _increasePercentage_Range * (newLevel - 2));
            return;
        }

        // Example: base 5, 0.05, level 3 gives 5 * 1.1 = 5.5.
        _currentRange = _baseRange * (1 + _increasePercentage_Range * (newLevel - 1));
    }
    public override float[] GetNumbersForDetailsDescription()
    {
        return new float[] { _increasePercentage_Range * 100};
    }
    public override void Disable()
    {
        // Stops the sweep and kills every tween tagged quadLaser, freezing beams and rotation
        // where they are. Base Disable is not called, so the GameObject stays active and the
        // coroutines started below can run.
        StopAllCoroutines();
        DOTween.Kill("quadLaser");

        // Retracts the beams and fades the loop sound out only while the ship lives, so a dead
        // ship skips the animation.
        if (_isRotatingLasers && PlayerShipRef.GetComponent<PlayerHealth>().CurrentHealth > 0)
        {
          // The retract uses the VictoryManager's duration rather than _dissolveDuration.
          VolumeRoutine = StartCoroutine(VolumeDown());
          StartCoroutine(RetractingLasers(SingletonMonoBehaviour<VictoryManager>.Instance.DisableUpgradeDuration));
        }       
    }
    IEnumerator MainOperation()
    {
        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        // Sweeps repeat until the player's health reaches zero.
        while(playerHealth.CurrentHealth > 0)
        {
            yield return StartCoroutine(RotatingLaserBeams());
            _isFirstTime = false;
       
            // Deferred changes are applied between sweeps, before the cooldown, so the next sweep
            // uses them.
            if(_hasUpgradedDuringRotatingLasers)
            {
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringRotatingLasers = false;
            }
            if (_hasMutatedDuringRotatingLasers)
            {
                ChangeToMutatedColor();
                _hasMutatedDuringRotatingLasers = false;
            }

            yield return new WaitForSeconds(_cooldown);
        }
    }

    Coroutine VolumeRoutine;
    IEnumerator VolumeUp()
    {
        // VolumeRoutine is assigned only after StartCoroutine returns, so when this runs it still
        // refers to the previous volume routine, which is stopped so two fades do not both change
        // the volume.
        if (VolumeRoutine != null)
        {
            StopCoroutine(VolumeRoutine);
        }

        LazerLoopSound.Play();

        // Ramps up from the current value at 5 per second, so from 0 it reaches 1 in 0.2 s; the
        // final assignment clamps any overshoot.
        float Duration = 0.2f;
        var Speed = 1 / Duration;
        while (LazerVolumeDynamic < 1)
        {
            LazerVolumeDynamic += Time.deltaTime * Speed;
            yield return null;
        }
        LazerVolumeDynamic = 1;
    }
    IEnumerator VolumeDown()
    {
        if (VolumeRoutine != null)
        {
            StopCoroutine(VolumeRoutine);
        }

        // Fades at 1 / _dissolveDuration per second, e.g. 10 per second for 0.1 s, then stops the
        // audio source.
        float Duration = _dissolveDuration;
        var Speed = 1 / Duration;
        while (LazerVolumeDynamic > 0)
        {
            LazerVolumeDynamic -= Time.deltaTime * Speed;
            yield return null;
        }
        LazerVolumeDynamic = 0;
        LazerLoopSound.Stop();
    }

    IEnumerator RotatingLaserBeams()
    {
        // Stays true until the retract finishes, which defers upgrades and mutation and keeps
        // AdjustingLasersOffset running.
        _isRotatingLasers = true;
        Timer = 0;
        // Snapping back makes every sweep start from the same rotation.
        _rotator.rotation = Quaternion.Euler(_startingRotation);

        for (int i = 0; i < _lightSabers.Length; i++)
        {
            if(_laserColliders[i] != null)
            {
                _laserColliders[i].enabled = true;
            }
            // Near-zero length, so activating the sabers shows no visible beam until they are
            // scaled up.
            _lightSabers[i].MaxLength = 0.001f;
        }
        StartCoroutine(AdjustingLasersOffset());
        // One frame passes before the sabers are activated.
        yield return null;

        for (int i = 0; i < _lightSabers.Length; i++)
        {
            _lightSabers[i].gameObject.SetActive(true);
        }
        yield return new WaitForSeconds(_preparationDuration);

        VolumeRoutine = StartCoroutine(VolumeUp());

        float extendDuration = 0.2f;
        for (int i = 0; i < _lightSabers.Length; i++)
        {
            // Range sets the x scale and _thickness the z scale. Both are read at sweep start, so
            // deferred upgrades show on the next sweep.
            var targetScale = new Vector3(_currentRange, 1, _thickness);
            _beamScalers[i].DOScale(targetScale, extendDuration).SetId("quadLaser");
     
            StartCoroutine(ScaleLightSaber(_lightSabers[i], _currentRange, extendDuration));
        }

        // FastBeyond360 lets the target rotation exceed a full turn. When mutated, two yoyo loops
        // sweep out and back, doubling the time to completion.
        var tweener = _rotator.DORotate(_targetRotation, _rotatingDuration, mode: RotateMode.FastBeyond360).SetEase(Ease.InOutSine).SetId("quadLaser");
        if(IsMutated)
        {
            tweener.SetLoops(2, LoopType.Yoyo);
        }
        yield return tweener.WaitForCompletion();

        VolumeRoutine = StartCoroutine(VolumeDown());

        // Waits for the full retract before clearing the flag.
        yield return RetractingLasers(_dissolveDuration);

        _isRotatingLasers = false;
    }

    IEnumerator RetractingLasers(float duration)
    {
        for (int i = 0; i < _beamScalers.Length; i++)
        {
            // Saber length shrinks in 90% of the time, so it reaches zero before the sabers are
            // deactivated.
            _beamScalers[i].DOScale(0, duration).SetId("quadLaser");
            StartCoroutine(ScaleLightSaber(_lightSabers[i], 0, duration * 0.9f));
        }

        yield return new WaitForSeconds(duration);

        for (int i = 0; i < _lightSabers.Length; i++)
        {
            if (_laserColliders[i] != null)
            {
                _laserColliders[i].enabled = false;
            }
            _lightSabers[i].gameObject.SetActive(false);
        }
    }

    IEnumerator AdjustingLasersOffset()
    {
        while (_isRotatingLasers)
        {  
            for (int i = 0; i < _beamScalers.Length; i++)
            {
                // Pushes each beam outward along its base direction by the ship's x scale minus 1.
                // For example, base (1.7, 0, 0) at scale 1.5 becomes (2.2, 0, 0), and at scale 1
                // the beam stays put.
                var offsetToUse = _baseLaserLocalPositions[i] + _baseLaserLocalPositions[i].normalized * (PlayerShipRef.OrientationTransform.localScale.x - 1);
                _beamScalers[i].localPosition = offsetToUse;
                _lightSabers[i].transform.localPosition = offsetToUse;
            }
            yield return null;           
        }
    }

    IEnumerator ScaleLightSaber(Quaranix_Laser_CustomController laser, float targetScale, float duration)
    {
        // Interpolates from the current length, so a retract started mid-extend continues from the
        // saber's present size.
        float startValue = laser.MaxLength;
        float timePassed = 0; 
        while (timePassed < duration)
        {
            laser.MaxLength = Mathf.Lerp(startValue, targetScale, timePassed / duration);
            yield return null;
            timePassed += Time.deltaTime;
        }
    }
    void OnTriggerEnter(Collider other)
    {
        // Physics trigger path: damages an enemy ship found on the collider or its parents.
        var enemyShip = other.GetComponentInParent<EnemyShip>();
        if (enemyShip != null)
        {
             enemyShip.TakeDamage(_damageToEnemyOnImpact);
        }
    }
}
