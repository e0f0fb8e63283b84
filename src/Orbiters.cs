/*
 * Runs a weapon upgrade that spins rings of satellites around the ship and damages enemy ships
 * they touch. Initialize builds one ring ("rotator") and starts MainOperation. That loop
 * repeatedly spins every ring for a set duration, then waits out a cooldown. Each satellite gets
 * an ECS entity whose transform Update copies from the satellite every frame, and hits arrive
 * through that entity's trigger callback. Upgrades rebuild the rings: either one larger ring, or
 * at max level one ring per evo spec. An upgrade that arrives mid-spin waits until the spin ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

public class Orbiters : ShipUpgrades
{
    [Serializable]
    public class EvoRotatorSpecs
    {
        /// <summary>
        /// Satellite count, orbit distance and uniform scale of one ring built at evolution.
        /// </summary>
        public int NumOfSats;
        public float Radius;
        public float Size;
    }
    
    [Header("Rotating Satellites Specs")]
    [SerializeField] private int _baseNumberOfSatellites = 3;

    [Header("Upgrading Specs")]
    [SerializeField] private int _increaseNumberOfSatellites = 1;
    
    [Header("Evo Specs")]
    [SerializeField] private List<EvoRotatorSpecs> _specsRotators = new List<EvoRotatorSpecs>();
    
    [Header("Mutation Specs")]
    [SerializeField] private float _mutationSpeedMultiplier;

    [Header("Basic Functionality Specs")]
    [SerializeField] private float _cooldown;
    [SerializeField] private float _duration;
    [SerializeField] private float _scalingDuration = 1;
    [SerializeField] private float _rotationSpeed;
    [SerializeField] private float _satelliteRadius = 5;
    [SerializeField] private float _satelliteSize = 1;
    [SerializeField] private GameObject _satellitePrefab;
    
    public SoundFXEngineAudioClipLoopData LoopSfx;

    /// <summary>
    /// Shared by the ECS trigger path and the collider trigger path, so both deal the same hit.
    /// </summary>
    private DamageInfo damageToEnemyOnImpact = new DamageInfo(1, true, WeaponId.Orbiters);

    private List<Transform> _rotators = new List<Transform>();

    [Header("For Debugging")] 
    [SerializeField] private int _currentNumberOfSatellites;
    /// <summary>
    /// Runs parallel to _manualEntities: GenerateSatellites adds one of each per satellite and
    /// ClearRotators empties both. Update relies on this to index them together.
    /// </summary>
    [SerializeField] private List<Transform> _orbs = new List<Transform>();
    private float _currentMutationSpeedMultiplier = 1f;
    private bool _isRotatingSatellites;
    /// <summary>
    /// Set when an upgrade arrives mid-spin; MainOperation applies the deferred upgrade once the
    /// spin ends.
    /// </summary>
    private bool _hasUpgradedDuringRotating;
    
    private List<ECSManualEntity> _manualEntities = new List<ECSManualEntity>();

    private Color _mutationEmissiveColor;
    public override void Initialize()
    {
        base.Initialize();
        Destroy(GetComponent<Rigidbody>());
        _currentNumberOfSatellites = _baseNumberOfSatellites;
        _mutationEmissiveColor = PlayerShipRef.EmmissiveMutatedColor * 0.4f;
        // The first ring is hidden at zero scale until RotateSatellites grows it.
        var rotator = CreateRotator(_currentNumberOfSatellites, _satelliteSize, _satelliteRadius);
        _rotators.Add(rotator);
        rotator.localScale = Vector3.zero;
        ToggleColliders(false);
        StartCoroutine(MainOperation());
    }

    private void Update()
    { 
        for (int i = 0; i < _orbs.Count; i++)
        {
            // Keeps each ECS entity on its satellite so ECS trigger checks follow the visible orb.
            _manualEntities[i].SetTransformToEntity(_orbs[i]);
        }
    }

    public override void Mutate()
    {
        base.Mutate();
        // Mutation speeds up spinning through the multiplier read in Rotating, and recolours rings
        // that already exist. GenerateSatellites colours rings built later.
        _currentMutationSpeedMultiplier = _mutationSpeedMultiplier;
        for (int i = 0; i < _rotators.Count; i++)
        {
            var rendererArray = _rotators[i].GetComponentsInChildren<MeshRenderer>();
            Helpers.SetColor(rendererArray, PlayerShipRef.PrimaryMutatedColor, _mutationEmissiveColor);
        }
    }
    
    private void ToggleColliders(bool isEnabled)
    {
        for (int i = 0; i < _orbs.Count; i++)
        {
            // Satellite colliders are destroyed during generation, so the null check skips orbs
            // whose collider is gone.
            var collider = _orbs[i].GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = isEnabled;
            }
        }
    }

    private Transform CreateRotator(int numberOfSats, float satSize, float radius)
    {
        var rotator = new GameObject();
        // Parented at zero local offset, so the ring's centre follows the ship.
        rotator.transform.parent = transform;
        rotator.transform.localPosition = Vector3.zero;
        
        GenerateSatellites(numberOfSats, rotator.transform, satSize, radius);
        return rotator.transform;
    }
    private GameObject[] GenerateSatellites(int numberOfSatellites, Transform rotator, float satelliteSize, float radius)
    {
        GameObject[] satellites = new GameObject[numberOfSatellites];

        // Spaces satellites evenly around the circle; with 4 satellites the step is π/2, placing
        // them at 0°, 90°, 180° and 270°.
        float angleStep = (2 * Mathf.PI) / numberOfSatellites;
        // The ring is at full scale while satellites are parented. Parenting keeps each
        // satellite's world size, so under a zero-scaled parent that size could not be kept. The
        // scale is reset to zero once the loop ends.
        rotator.localScale = Vector3.one;

        for (int i = 0; i < numberOfSatellites; i++)
        {
            Vector3 pos = new Vector3(radius * Mathf.Cos(i * angleStep), 0f, radius * Mathf.Sin(i * angleStep));

            // The offset is shifted into world space because Instantiate takes a world position.
            pos += transform.position;

            var satellite = Instantiate(_satellitePrefab, pos, Quaternion.identity);
            satellite.transform.localScale = Vector3.one * satelliteSize;
            // Turns each satellite about the vertical axis to match its place on the circle, with
            // a fixed 50° tilt about z.
            satellite.transform.rotation = Quaternion.Euler(0f, -angleStep * i * Mathf.Rad2Deg, 50f);

            satellite.transform.parent = rotator;
            satellites[i] = satellite;
            if (IsMutated)
            {
                var rendererArray = satellite.GetComponentsInChildren<MeshRenderer>();
                Helpers.SetColor(rendererArray, PlayerShipRef.PrimaryMutatedColor, _mutationEmissiveColor);
            }
            _orbs.Add(satellite.transform);
            
            var ecsEntity = new ECSManualEntity(ECSManager.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Orbiter);
            // The entity is bound to this component's GameObject and reports hits to
            // OnTriggerEnterECS, which applies the damage.
            ecsEntity.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;
            ecsEntity.SetTransformToEntity(satellite.transform);
            _manualEntities.Add(ecsEntity);
            // The satellite's own collider is removed; hits are taken from the ECS entity.
            Destroy(satellite.GetComponent<Collider>());
        }
        rotator.localScale = Vector3.zero;

        return satellites;
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        // Rebuilding now would destroy rings that are still spinning, so the upgrade is only
        // flagged here.
        if (_isRotatingSatellites)
        {
            _hasUpgradedDuringRotating = true;
            return;
        }
        // Stops the running MainOperation before the rebuild so that only one loop exists once it
        // restarts.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());
    }

    private void Upgrade(int newLevel)
    {
        // The final level swaps to the evo rings; every other level adds satellites to the single
        // ring.
        if (newLevel == MaxUpgrades)
        {
            Evolution();
        }
        else
        {
            IncreaseNumberOfSatellites();
        }
    }

    private void Evolution()
    {
        ClearRotators();
        
        for (int i = 0; i < _specsRotators.Count; i++)
        {
            var rotator = CreateRotator(_specsRotators[i].NumOfSats, _specsRotators[i].Size, _specsRotators[i].Radius);
            _rotators.Add(rotator);
            rotator.localScale = Vector3.zero;
        }
        ToggleColliders(false);
    }

    private void ClearRotators()
    {
        // The iterator undoes its own increment, so i stays at 0: each pass destroys and removes
        // the first entity until the list is empty.
        for (int i = 0; i < _manualEntities.Count; i--, i++)
        {
            _manualEntities[i].Destroy();
            _manualEntities.RemoveAt(i);
        }
        for(int i = 0; i < _rotators.Count; i++)
        {
            Destroy(_rotators[i].gameObject);
        }
        _rotators.Clear();
        // Clearing _orbs here keeps it the same length as the now empty _manualEntities.
        _orbs.Clear();
    }

    private void IncreaseNumberOfSatellites()
    {
        ClearRotators();

        // For example, base 3, +1 per level and UpgradeLevel 3 give 3 + 2×1 = 5 satellites.
        _currentNumberOfSatellites = _baseNumberOfSatellites + (UpgradeLevel - 1) * _increaseNumberOfSatellites;
        
        var rotator = CreateRotator(_currentNumberOfSatellites, _satelliteSize, _satelliteRadius);
        _rotators.Add(rotator);
        rotator.localScale = Vector3.zero;
        ToggleColliders(false);
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Feeds the upgrade description with the number of satellites added per level.
        return new float[]{_increaseNumberOfSatellites};
    }

    public override void Disable()
    {
        StopAllCoroutines();
        // Rings are only shrunk if a spin is in progress. Otherwise they are already at zero
        // scale.
        if (_isRotatingSatellites)
        {
            for (int i = 0; i < _rotators.Count; i++)
            {
                _rotators[i].DOScale(0, VictoryManager.Instance.DisableUpgradeDuration).SetEase(Ease.InSine).SetId("Scaling");
            }
            LoopSfx.Stop();
            _isRotatingSatellites = false;
        }
    }

    private IEnumerator MainOperation()
    {
        PlayerHealth playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();
        // Health is checked once per cycle, so the spin already running finishes after health
        // reaches zero.
        while (playerHealth.CurrentHealth > 0)
        {
            for (int i = 0; i < _rotators.Count; i++)
            {
                // Even-indexed rings spin one way and odd-indexed rings the other.
                StartCoroutine(RotateSatellites(_rotators[i], i % 2 == 0));
            }

            // Every ring's coroutine writes the one shared flag, and all use the same timings, so
            // this waits for the spin as a whole.
            yield return new WaitWhile(() => _isRotatingSatellites);

            if (_hasUpgradedDuringRotating)
            {
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringRotating = false;
            }
                
            yield return new WaitForSeconds(_cooldown);
        }
    }

    private IEnumerator RotateSatellites(Transform rotator, bool clockwiseRotation)
    {
        _isRotatingSatellites = true;
        rotator.localScale = Vector3.zero;
        ToggleColliders(true);
            
        StartCoroutine(Rotating(rotator, clockwiseRotation));

        LoopSfx.FadeInDuration = _scalingDuration;
        
        LoopSfx.Play();
        rotator.DOScale(1, _scalingDuration).SetEase(Ease.InSine).SetId("Scaling");
        // Timeline with _duration 5 and _scalingDuration 1: the ring grows from 0 to 1 s, holds,
        // and shrinks from 4 s. Colliders switch off and the flag clears at 5 s.
        yield return new WaitForSeconds(_duration - _scalingDuration);
        
        
        LoopSfx.FadeOutDuration = _scalingDuration;
        
        LoopSfx.Stop();
        
        rotator.DOScale(0, _scalingDuration).SetEase(Ease.InSine).SetId("Scaling");
        yield return new WaitForSeconds(_scalingDuration);

        ToggleColliders(false);
        _isRotatingSatellites = false;
    }

    private IEnumerator Rotating(Transform rotator, bool clockwiseRotation = true)
    {
        int direction = clockwiseRotation ? 1 : -1;
        float timePassed = 0;
        while (timePassed < _duration)
        {
            // Degrees per second scaled by the mutation multiplier; a negative direction flips the
            // axis and so the spin.
            rotator.Rotate(direction * Vector3.up, _rotationSpeed * _currentMutationSpeedMultiplier * Time.deltaTime);
            yield return null;
            // Stops after _duration seconds, matching the grow-hold-shrink timeline in
            // RotateSatellites.
            timePassed += Time.deltaTime;
        }
    }
    //ECS
    private void OnTriggerEnterECS(Entity other)
    {
        //In a case where the target that hit you is no longer valid, just do null checking.
        if (ECSManagerRef.EnemyShipExists(other) == false)
        {
            // Entities that are not live enemy ships are ignored.
            return;
        }
        ECSManagerRef.DealDamageToShip(other, damageToEnemyOnImpact);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Handles hits from colliders that remain in the hierarchy, searching the hit collider's
        // parents for an EnemyShip.
        EnemyShip enemyShip = other.GetComponentInParent<EnemyShip>();
        if (enemyShip != null)
        {
            enemyShip.TakeDamage(damageToEnemyOnImpact);
        }
    }

    private void OnDestroy()
    {
        // Stops MainOperation and any spin and rotation coroutines started by this component.
        StopAllCoroutines();
    }
}
