/*
 * Upgrade that drops a SlowDownField at the ship's position every _cooldown seconds, parented
 * under the ship's projectile holder and given a copy of the current specs with the mutation flag.
 * Levels grow the radius, the top level switches to the evolution cooldown, and Disable cuts short
 * a field that has finished growing in.
 */
using DG.Tweening;
using NaughtyAttributes;
using TMPro;
using UnityEngine;

public class SlowFieldSpawner : ShipUpgrades
{
    [Header("SlowField Specs")]
    [SerializeField] private SlowDownField.Data _baseSpecs;

    [Header("Upgrading Specs")]
    [SerializeField] private float _increasePercentage_Radius = 0.05f;

    [Header("Evo Specs")]
    [SerializeField] private float _evoCooldown;

    [Header("Basic Functionality Specs")]
    [SerializeField] private float _cooldown;

    [SerializeField] private GameObject _trailPrefab;
    

    [Header("Audio")]
    [SerializeField] private SoundFXEngineAudioClipData _slowFieldDropped;

    [Header("For Debugging")]
    [SerializeField] private SlowDownField.Data _currentSpecs;

    private float _timePassed;
    private SlowDownField _slowfieldRef;

    public override void Initialize()
    {
        base.Initialize();
        // Upgrades always scale from _baseSpecs, so _currentSpecs is the working copy.
        _currentSpecs = _baseSpecs;

        // Starting full means the first field drops on the next Update.
        _timePassed = _cooldown;
    }

    public override void Disable()
    {
        base.Disable();
        // Only a fully grown field is shut down here; StopAllCoroutines keeps its own Lifespan
        // timer from calling Die a second time.
        if(_slowfieldRef!=null && _slowfieldRef.IsFullyActive)
        {
            _slowfieldRef.StopAllCoroutines();
            // Kills every tween carrying this id, which all fields share, not only this field's.
            DOTween.Kill("ForceFieldActive");
            _slowfieldRef.Die();
        }
    }

    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        if (newLevel == MaxUpgrades)
        {
            _cooldown = _evoCooldown;
        }
        else
        {
            // Radius grows linearly: with 0.05 at level 3, base × (1 + 0.05 × 2) = 1.1 × base. The
            // top level keeps the previous radius.
            _currentSpecs.Radius = _baseSpecs.Radius * (1 + _increasePercentage_Radius * (newLevel - 1));
        }

        // With no field out yet, the timer is filled so the next Update drops one.
        if( _slowfieldRef== null)
            _timePassed=_cooldown;
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Percentage for the description text: 0.05 becomes 5.
        return new[] { _increasePercentage_Radius * 100 };
    }

    void Update()
    {
        _timePassed += Time.deltaTime;
        if (_timePassed >= _cooldown)
        {
            _timePassed = 0f;
            _slowfieldRef =
                Instantiate(_trailPrefab, transform.position, Quaternion.identity)
                    .GetComponent<SlowDownField>();
            // Specs is assigned right after Instantiate, before the field's Start runs on a later
            // frame, so Start sees these values.
            _currentSpecs.IsMutated = IsMutated;
            _slowfieldRef.Specs = _currentSpecs;
            _slowfieldRef.transform.SetParent(PlayerShipRef.ProjectileHolder);
            _slowFieldDropped.Play();
            
        }
    }
}
