/*
 * A pickup that, once the player's ship touches it, tells the experience loot system to pull every
 * experience orb toward the ship. Start builds a physics entity from the shared ActivateBomb
 * prefab, moves it to this transform, subscribes to its trigger, and starts a looping scale pulse.
 * OnPlayerEnter tears the entity and pulse down once and then activates; the _isActivated flag
 * keeps the sound and pull to a single run.
 */
using DG.Tweening;
using NaughtyAttributes;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Serialization;

public class CollectAllXP : Activateable
{
    private ECSManualEntity _manualEntityRef;
    private bool _isActivated;

    private void Start()
    {
        // The entity lives outside the GameObject, so it has to be destroyed explicitly in
        // OnPlayerEnter.
        _manualEntityRef = new ECSManualEntity
            (SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.ActivateBomb);

        _manualEntityRef.SetTransformToEntity(transform);
        _manualEntityRef.Bind(gameObject).OnTriggerEnter += OnPlayerEnter;


        float animDuration = 0.2f;
        
        Sequence sequence = DOTween.Sequence();
        
        sequence.Append(transform.DOScale(1.1f, animDuration)
            .SetEase(Ease.InCubic));

        // A loop count of -1 repeats forever; with Yoyo the scale goes up to 1.1 over 0.2s, then
        // back down over 0.2s.
        sequence.SetLoops(-1, LoopType.Yoyo);

        sequence.SetId(GetInstanceID());
    }

    protected override void Update()
    {
        base.Update();
    }

    private void OnPlayerEnter(Entity entity)
    {
        // Nulling the reference makes the teardown run once, even if the trigger fires again;
        // DieWithDelay is still called on every entry.
        if (_manualEntityRef != null)
        {
            _manualEntityRef.Destroy();
            _manualEntityRef = null;
            // Kills only this pickup's looping pulse, tagged with its instance id.
            DOTween.Kill(GetInstanceID());
            OnPlayerShipActivated();
        }
        DieWithDelay();
    }

    public override void OnPlayerShipActivated()
    {
        // The physics trigger's flag stays set, so the base Update calls this every frame; only
        // the first call pulls.
        if (_isActivated) return;
        _isActivated = true;
        base.OnPlayerShipActivated();

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);
        // Sets a flag rather than pulling directly, so the pull happens inside the loot system's
        // next update.
        SingletonMonoBehaviour<ECSLootManager>.Instance.ECSLootExperienceSystemRef.PullAllExperienceNextFrame = true;
    }
}
