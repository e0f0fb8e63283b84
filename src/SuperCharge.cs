/*
 * Repeating area pulse for the player ship: after a flickering preparation visual, a pooled
 * force-field effect and a damaging sphere grow to the pulse radius and shrink back, then the loop
 * waits out the cooldown and runs again while the ship's health is above zero. Damage comes
 * through an ECS entity bound to this object, whose transform follows the damaging sphere each
 * frame, and through physics triggers on enemy ships. Level-ups that arrive mid-pulse are only
 * flagged and applied after the pulse; otherwise they restart the loop at once. Every tween
 * carries the id "Supercharging" so Disable can kill them together.
 */
using Unity.Entities;
using UnityEngine;
using DG.Tweening;

public class SuperCharge : ShipUpgrades
{
    [Header("SuperCharge Specs")]
    [SerializeField] private float _baseCooldown = 5.0f;

    [Header("Upgrading Specs")]
    [SerializeField] private float _decreasePercentage_Cooldown = 0.05f; 

    [Header("Mutation Specs")]
    [SerializeField] private Gradient _mutationColor;

    [Header("Evo Specs")]
    [SerializeField] private float _evoRadius = 0;

    [Header("Basic Functionality Specs")]
    [SerializeField] private float _radius;
    [SerializeField] private float _expandingDuration = 0.6f;
    [SerializeField] private float _prepAnimationDuration = 1.0f;
    [SerializeField] private float _flickerInterval = 0.1f;
    [SerializeField] private Transform _prepVFX;
    [SerializeField] private Transform _damagingSphere;
    public float BlendInTimeLength = 1.50f;

    [Header("Audio")]
    [SerializeField] private AudioClip _preparation;
    [SerializeField] private AudioClip _explosion;

    [Header("For Debugging")]
    [SerializeField] private float _currentCooldown;

    public GameObject EffectPrefab;
    private ForceFieldControllerCustom ForceFieldRef;
    public float EffectDefaultRadius;
    private float LinearProgressFx;


    private ECSManualEntity ManualEntityRef;
    private DamageInfo _damageInfo = new DamageInfo(1, true, WeaponId.Supercharge);
    /// <summary>
    /// True from the start of SuperCharging until its end; it decides whether upgrades wait and
    /// whether Disable must wind down the effect.
    /// </summary>
    private bool _isSuperchanging;
    private bool _hasUpgradedDuringSupercharging;
    private PlayerHealth _healthRef;
    private PoolingManager.PoolItemData PollItemRef;
    
    public override void Initialize()
    {
        base.Initialize();

        _currentCooldown = _baseCooldown;
        _healthRef = PlayerShipRef.GetComponent<PlayerHealth>();

        ManualEntityRef = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.SuperCharge);
        ManualEntityRef.SetTransformToEntity(transform);
        ManualEntityRef.Bind(gameObject).OnTriggerEnter += OnTriggerEnterECS;

        // With the Rigidbody and the sphere's collider gone, hits from the sphere come through the
        // ECS entity bound above.
        Destroy(GetComponent<Rigidbody>());
        Destroy(_damagingSphere.GetComponent<SphereCollider>());

        StartCoroutine(MainOperation());
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);

        if (_isSuperchanging == true)
        {
            _hasUpgradedDuringSupercharging = true;
            return;
        }       

        // Restarting MainOperation fires a new pulse straight away and begins the cooldown afresh
        // with the upgraded values.
        StopAllCoroutines();
        Upgrade(newLevel);
        StartCoroutine(MainOperation());        
    }

    public override void Mutate()
    {
        base.Mutate();

        var r = _prepVFX.GetComponentsInChildren<MeshRenderer>();
        Helpers.SetColor(r, PlayerShipRef.PrimaryMutatedColor, PlayerShipRef.EmmissiveMutatedColor);
    }

    private void Update()
    {
        // Pushes the tweened LinearProgressFx to the effect each frame, and the entity copies the
        // sphere's transform so its trigger size follows the scale tween.
        if (ForceFieldRef != null) ForceFieldRef.SetLinearProgress(LinearProgressFx);
        ManualEntityRef.SetTransformToEntity(_damagingSphere);
    }

    private void Upgrade(int newLevel)
    {
        if (newLevel == MaxUpgrades)
        {
            _radius = _evoRadius;
        }
        else
        {
            // For base 5, 5 percent and level 3 the cooldown is 5 × (1 − 0.1) = 4.5 seconds; the
            // final level changes only the radius and keeps the cooldown reached at the level
            // before.
            _currentCooldown = _baseCooldown * (1 - (_decreasePercentage_Cooldown * (newLevel - 1)));            
        }       
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        return new float[] { _decreasePercentage_Cooldown * 100 };
    }

    public override void Disable()
    {
        StopAllCoroutines();

        if (_isSuperchanging == true)
        {
            _prepVFX.gameObject.SetActive(false);

            if (ForceFieldRef != null)
            {
                DOTween.Kill("Supercharging");
                // Instead of the normal shrink, the effect scales down over the duration
                // VictoryManager supplies.
                ForceFieldRef.transform.DOScale(0, SingletonMonoBehaviour<VictoryManager>.Instance.DisableUpgradeDuration);
            }
        }
    }

    private System.Collections.IEnumerator MainOperation()
    {       
        var playerHealth = PlayerShipRef.GetComponent<PlayerHealth>();

        // Health is tested only once per cycle, after the cooldown, so a pulse that has started
        // runs to its end unless the coroutines are stopped.
        while (playerHealth.CurrentHealth > 0)
        {
            yield return SuperCharging();           

            if (_hasUpgradedDuringSupercharging == true)
            {
                Upgrade(UpgradeLevel);
                _hasUpgradedDuringSupercharging = false;
            }

            yield return new WaitForSeconds(_currentCooldown);
        }
    }

    private System.Collections.IEnumerator SuperCharging()
    {
        _isSuperchanging = true;

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(_preparation);

        _prepVFX.gameObject.SetActive(false);
        float timePassed = 0;
        // Toggles the preparation visual every _flickerInterval; with 1.0 and 0.1 that is about
        // ten toggles, after which it is left on.
        while (timePassed < _prepAnimationDuration)
        {
            _prepVFX.gameObject.SetActive(!_prepVFX.gameObject.activeSelf);

            yield return new WaitForSeconds(_flickerInterval);

            timePassed += _flickerInterval;
        }
        _prepVFX.gameObject.SetActive(true);

        PollItemRef = SingletonMonoBehaviour<PoolingManager>.Instance.Play(PoolingManager.PoolId.Supercharge, Vector3.zero, Quaternion.identity, 0.1f * Vector3.one);      
        ForceFieldRef = PollItemRef.Instance.GetComponent<ForceFieldControllerCustom>();
        ForceFieldRef.ProceduralGradientRampIndex = 0;

        if (IsMutated == true)
        {
            // The invulnerability covers both the grow and the shrink, 2 × _expandingDuration.
            _healthRef.StartCoroutine(_healthRef.BeingInvulnerableForTime(_expandingDuration * 2, false));
            ForceFieldRef.ProceduralGradientRampIndex = 1;
        }

        ForceFieldRef.UpdateRampTexture();
        
        ForceFieldRef.transform.position = transform.position;
        ForceFieldRef.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        // Scale factor for the effect relative to its radius at scale 1; for example radius 5 and
        // EffectDefaultRadius 0.5 give 20. The damaging sphere uses _radius × 2 directly.
        var scale = (_radius / EffectDefaultRadius) * 2;

        DOTween.To(() => LinearProgressFx, x => LinearProgressFx = x, 1, BlendInTimeLength).SetId("Supercharging");       
        ForceFieldRef.transform.DOScale(scale, _expandingDuration).SetEase(Ease.OutCubic).SetId("Supercharging");
        
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(_explosion);
        _damagingSphere.DOScale(_radius * 2, _expandingDuration).SetEase(Ease.OutCubic).SetId("Supercharging");
        yield return new WaitForSeconds(_expandingDuration);

        ForceFieldRef.transform.DOScale(0, _expandingDuration).SetEase(Ease.InCubic).SetId("Supercharging");
        // The fade of LinearProgressFx starts halfway through the shrink and lasts the other half,
        // so it reaches 0 as the shrink ends.
        StartCoroutine(DelayFade(_expandingDuration * 0.5f));

        _damagingSphere.DOScale(0, _expandingDuration).SetEase(Ease.InCubic).SetId("Supercharging");
        yield return new WaitForSeconds(_expandingDuration);

        _prepVFX.gameObject.SetActive(false);

        PollItemRef.TimeSpawned = float.MinValue;
        PollItemRef.RestoreParent();
        // Clearing the reference stops Update, LateUpdate and the hit handlers from touching the
        // effect once it is handed back.
        ForceFieldRef = null;

        _isSuperchanging = false;
    }

    private System.Collections.IEnumerator DelayFade(float amount)
    {
        yield return new WaitForSeconds(amount);

        DOTween.To(() => LinearProgressFx, x => LinearProgressFx = x, 0, amount).SetId("Supercharging");
    }

    private void OnTriggerEnterECS(Entity other)
    {
        // Non-enemy entities are ignored; a hit during a pulse emits one particle at the enemy
        // before damage is dealt.
        if (ManualEntityRef.EnemyShipExists(other) == false) return;

        var shipPosition = ManualEntityRef.HelperGetEntityPosition(other);
        if (ForceFieldRef != null)
        {
            ForceFieldRef.controlParticleSystem.transform.position = shipPosition;
            ForceFieldRef.controlParticleSystem.Emit(1);
        }

        ECSManagerRef.DealDamageToShip(other, _damageInfo);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Physics-trigger path for enemy ships found through any parent of the collider, with the
        // same particle and damage as the ECS path.
        var enemyShipRef = other.GetComponentInParent<EnemyShip>();       

        if (enemyShipRef != null)
        {
            if (ForceFieldRef != null)
            {
                ForceFieldRef.controlParticleSystem.transform.position = enemyShipRef.transform.position;
                ForceFieldRef.controlParticleSystem.Emit(1);
            }          
            
            enemyShipRef.TakeDamage(_damageInfo);
        }
    }

    private void LateUpdate()
    {
        if (ForceFieldRef != null)
        {
            // Runs after the frame's Update calls so the effect sits on the ship's final position
            // for the frame.
            PollItemRef.Instance.transform.position = transform.position;       
        }
    }

    private void OnDestroy()
    {
        // A pulse cut off by destruction still stamps the pooled item and drops the reference; the
        // ECS entity is destroyed here since this object created it.
        if (ForceFieldRef != null)
        {
            PollItemRef.TimeSpawned = float.MinValue;
            ForceFieldRef = null;
        }

        if (ManualEntityRef != null)
        {
            ManualEntityRef.Destroy();
            ManualEntityRef = null;
        }

        StopAllCoroutines();        
    }
}
