/*
 * A health pickup that heals the player when the ship touches it. Start creates a physics entity
 * from the ActivateBomb prefab, places it at this transform, subscribes to its trigger, and starts
 * an endless grow-and-shake animation tagged with the instance id. On the first trigger entry the
 * entity and animation are torn down and OnPlayerShipActivated runs. That method plays the sound
 * and calls IncreaseHealth once, guarded by _isActivated.
 */
using DG.Tweening;
using NaughtyAttributes;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Serialization;

public class GainHealth : Activateable
{
    /// <summary>
    /// Passed straight to PlayerHealth.IncreaseHealth; defaults to true.
    /// </summary>
    [SerializeField] private bool _surpassMaxHealth = true;
    private ECSManualEntity _manualEntityRef;
    private bool _isActivated;

    private void Start()
    {
        _manualEntityRef = new ECSManualEntity
            (SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.ActivateBomb);

        _manualEntityRef.SetTransformToEntity(transform);
        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnPlayerEnter;


        float animDuration = 0.35f;
        
        Sequence sequence = DOTween.Sequence();
        
        // The duration is split 60/40. The grow to 1.3 takes 0.35 × 0.6 = 0.21s.
        sequence.Append(transform.DOScale(1.3f, animDuration * 0.6f)
            .SetEase(Ease.InOutSine));

        // The shake lasts 0.35 × 0.4 = 0.14s, with strength (1.0, 0, 0.9) × 0.2 = (0.2, 0, 0.18),
        // so Y never shakes. Yoyo then plays the whole sequence backwards.
        sequence.Append(transform.DOShakeScale(animDuration * 0.4f, new Vector3(1.0f, 0, 0.9f) * 0.2f, 10, 90, true));

        sequence.SetLoops(-1, LoopType.Yoyo);
        sequence.SetId(GetInstanceID());
    }

    protected override void Update()
    {
        base.Update();
    }

    private void OnPlayerEnter(Entity entity)
    {
        // The null guard makes teardown and healing happen once. DieWithDelay still runs on every
        // entry.
        if (_manualEntityRef != null)
        {
            _manualEntityRef.Destroy();
            _manualEntityRef = null;
            // Kills only this pickup's idle tween, tagged with its instance id.
            DOTween.Kill(GetInstanceID());
            OnPlayerShipActivated();
        }
        DieWithDelay();
    }

    public override void OnPlayerShipActivated()
    {
        // The physics trigger's flag stays set, so the base Update calls this every frame; only
        // the first call heals.
        if (_isActivated) return;
        _isActivated = true;
        base.OnPlayerShipActivated();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);

        // Reaches the player through the PlayerShip singleton, unlike Loot, which goes through
        // WaveSpawner.
        PlayerHealth playerHp = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>();
        playerHp.IncreaseHealth(_surpassMaxHealth);
    }
}
