/*
 * Turns a placed bomb into a radius attack on enemy ships once the player ship touches it. Start
 * reads the radius bought through the shop upgrade, scales a preview sphere to it and registers an
 * ECS trigger entity. Either that entity's trigger or the base class's collider flag leads to
 * OnPlayerShipActivated, which runs once: it plays a sound, optionally shakes, explodes and
 * schedules the object's destruction. OnDestroy releases the ECS entity and the transform's
 * tweens.
 */
using DG.Tweening;
using Unity.Entities;
using UnityEngine;

public class ActivatableBomb : Activateable
{
    [SerializeField] float _shakeDuration;
    [SerializeField] LayerMask _detectionLayers;
    public float RingNaturalRadius;
    public GameObject SphereRadius;
    public GameObject SphereRadiusHQ;
    private ECSManualEntity ManualEntityRef;
    float[] _radiusLevels;
    float _currentRadius;
    bool _isActivated;

    private void Start()
    {
        // The base DieWithDelay destroys the object after DyingDelay, so this ties the bomb's
        // lifetime to the length of the shake.
        DyingDelay = _shakeDuration;
        _radiusLevels = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.ActivateableBomb).Values;
        var upgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.ActivateableBomb);
        var currentLevel = 0;
        if (upgradeData != null)
        {
            currentLevel = upgradeData.CurrentLevel;
        }
        // The radius table is indexed by upgrade level, and the level is 0 when the profile has no
        // data for this upgrade; for example, Values {2, 3, 4} at level 1 gives radius 3.
        _currentRadius = _radiusLevels[currentLevel];
        if (GameBoot.IsRunningOnLastGenHardware())
        {
            SphereRadius.SetActive(true);
            SphereRadiusHQ.SetActive(false);
            // The scale is the diameter divided by the ring mesh's own radius, so radius 3 with
            // RingNaturalRadius 1.5 scales to 4. The HQ sphere below is scaled by the diameter
            // alone.
            SphereRadius.transform.DOScale(Vector3.one * _currentRadius * 2 / RingNaturalRadius, 0.2f);
        }
        else
        {
            SphereRadius.SetActive(false);
            SphereRadiusHQ.SetActive(true);
            SphereRadiusHQ.transform.DOScale(Vector3.one * _currentRadius * 2 , 0.2f);
        }

        ManualEntityRef = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.ActivateBomb);
        ManualEntityRef.SetTransformToEntity(transform);
        ManualEntityRef.Bind(gameObject).OnTriggerEnter += OnPlayerEnter;
    }

    protected override void Update() 
    {
        base.Update();
    }

    void OnPlayerEnter(Entity entity)
    {
        if (ManualEntityRef != null)
        {
            // The entity is destroyed and nulled before activating, so a repeated trigger event
            // does nothing.
            ManualEntityRef.Destroy();
            ManualEntityRef = null;
            OnPlayerShipActivated();
        }
    }

    public override void OnPlayerShipActivated()
    {
        // The physics trigger's flag stays set, so the base Update calls this every frame; only
        // the first call activates.
        if (_isActivated) return;
        _isActivated = true;
        base.OnPlayerShipActivated();
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(ActivateSfx);

        if (_shakeDuration > 0)
        {
            // Explode runs when the shake completes, and with no shake it runs at once.
            transform.DOShakePosition(_shakeDuration, new Vector3(1, 0, 1) * 0.15f, 100, 90f, false, false).SetEase(Ease.InExpo).OnComplete(Explode);
        }
        else
        {
            Explode();
        }
        DieWithDelay();
    }

    private void Explode()
    {
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(transform.position, _currentRadius, 1, true, WeaponId.ActivatableBomb);
        SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraShakeForTime(0.4f, 2f);
        // The pooled explosion is scaled to the damage diameter, matching the preview sphere.
        SingletonMonoBehaviour<PoolingManager>.Instance.Play(PoolingManager.PoolId.Explosion_Simple_Yellow, transform.position, Quaternion.identity, Vector3.one * _currentRadius * 2);
    }

    private void OnDestroy()
    {
        if (ManualEntityRef != null)
        {
            ManualEntityRef.Destroy();
            ManualEntityRef=null;
        }
        transform.DOKill();
    }
}
