/*
 * A mutation pickup that, when touched by the player's ship, removes itself from MutationSpawner's
 * tracking and opens the mutation UI. Start creates a physics entity from the ActivateBomb prefab,
 * places it at this transform, subscribes to its trigger, and builds an endless shake-scale-shake
 * animation from the serialized fields. The first trigger entry destroys the entity, kills the
 * animation, and unregisters the pickup. It then runs OnPlayerShipActivated, which plays the sound
 * and shows the UI once.
 */
using DG.Tweening;
using NaughtyAttributes;
using Unity.Entities;
using UnityEngine;

public class Mutation : Activateable
{
    [SerializeField] private float _durationScale;
    [SerializeField] private float _durationShake;
    [SerializeField] private float _scale;
    [SerializeField] private float _shakeMagnitude;
    [SerializeField] private Ease _ease;
    [SerializeField] private Vector3 _shakeScaleNormal;
    private ECSManualEntity _manualEntityRef;
    private bool _isActivated;

    private void Start()
    {
        _manualEntityRef = new ECSManualEntity
            (SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.ActivateBomb);

        _manualEntityRef.SetTransformToEntity(transform);
        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnPlayerEnter;


        Sequence sequence = DOTween.Sequence();
        
        // The arguments are duration, strength (_shakeScaleNormal × _shakeMagnitude), vibrato 10,
        // randomness 90, and fade-out on.
        sequence.Append(transform.DOShakeScale(_durationShake, _shakeScaleNormal * _shakeMagnitude, 10, 90, true));
        sequence.Append(transform.DOScale(_scale, _durationScale)
            .SetEase(_ease));
        sequence.Append(transform.DOShakeScale(_durationShake, _shakeScaleNormal * _shakeMagnitude, 10, 90, true));
        // One pass takes 2 × _durationShake + _durationScale; with Yoyo, every other pass plays in
        // reverse.
        sequence.SetLoops(-1, LoopType.Yoyo);
        sequence.SetId(GetInstanceID());
    }

    protected override void Update()
    {
        base.Update();
    }

    private void OnPlayerEnter(Entity entity)
    {
        if (_manualEntityRef != null)
        {
            _manualEntityRef.Destroy();
            _manualEntityRef = null;
            // Kills only this pickup's idle animation, tagged with its instance id.
            DOTween.Kill(GetInstanceID());
            // Unregisters inside the null guard, so the spawner is told only once, before
            // activation runs.
            SingletonMonoBehaviour<MutationSpawner>.Instance.RemovePickedMutation(this);
            OnPlayerShipActivated();
        }
        // Runs on every trigger entry, even after teardown.
        DieWithDelay();
    }

    public override void OnPlayerShipActivated()
    {
        // The physics trigger's flag stays set, so the base Update calls this every frame; only
        // the first call opens the choice.
        if (_isActivated) return;
        _isActivated = true;
        base.OnPlayerShipActivated();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);
        // Plays the sound and shows the mutation choice only on the first call, behind the
        // _isActivated guard above.
        SingletonMonoBehaviour<UIMutation>.Instance.Show(0.0f);
    }
}
