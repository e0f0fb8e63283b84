/*
 * Runs the player's health: it sets starting health from the ship type and the extra-health
 * upgrade, subtracts incoming damage, grants timed invulnerability after each damaging hit the
 * player survives, and tears down the session on death. Invulnerability is a counter. Reaching
 * zero does not end it at once; it starts a halo-blinking coroutine that clears _isInvulnerable
 * when it finishes. Hits arrive from the ECS collision callback bound in Start and from Unity's
 * OnCollisionEnter, and both go through TakeDamage. Upgrade level arrays are read in Start, so the
 * duration and extra-health getters need Start to have run first.
 */
using System.Collections;
using UnityEngine;

public class PlayerHealth : HealthSystem
{

    [SerializeField]
    float _cameraShakeAmount = 1;

    [SerializeField]
    float _cameraShakeDuration = 1;

    [SerializeField]
    private bool _debugAttackerId = false;

    [SerializeField]
    private float _upgradeInvulnerabilityDuration = 1;


    [SerializeField]
    private float _glowSize = 1;
    [SerializeField]
    private float _haloTrembleInterval;
    [SerializeField]
    private float _haloTrembleDuration;



    [Header("Cached Refs")]
    [SerializeField]
    private GameObject _invulnerabilityHalo;

    public FragmentDebrisEffect[] FragmentsPool;
    private bool _isInvulnerable = false;
    /// <summary>
    /// Indexed by the profile's upgrade level, with index 0 used when the profile has no data for
    /// the upgrade.
    /// </summary>
    private float[] _invulnerabilityDurationLevels;
    private float[] _extraHealthLevels;

    private int _invulCounter = 0;
    /// <summary>
    /// Raising the count above zero turns invulnerability and the halo on; lowering it never turns
    /// them off here, which happens at the end of HaloTrembling.
    /// </summary>
    private int InvulnerabilityCounter
    {
        get => _invulCounter;
        set
        {
            _invulCounter = value;

            if (_invulCounter > 0)
            {
                _isInvulnerable = true;
                _invulnerabilityHalo.SetActive(true);
            }
        }
    }

    private Coroutine _haloTrembling = null;
    private bool _haloIsTrembling = false;

    /// <summary>
    /// Cap applied by IncreaseHealth; health set in Start from the extra-health upgrade is not
    /// checked against it.
    /// </summary>
    public readonly int PLAYER_HEALTH_LIMIT = 10;

    public PlayerShip PlayerShipRef;

    /// <summary>
    /// Damage dealt back to an enemy that hits the player through OnCollisionEnter.
    /// </summary>
    private DamageInfo damageToEnemyOnImpact = new DamageInfo(100, false, "PlayerShip");

    /// <summary>
    /// Blocks damage in TakeDamage like _isInvulnerable, but without the halo or trembling; it is
    /// public and not changed in this class.
    /// </summary>
    public int HiddenInvulnerabilityCounter = 0;

    private void Start()
    {
        PlayerShipRef = GetComponent<PlayerShip>();

        // A Challenger sub-ship is locked to one health and skips the extra-health upgrade, so
        // _extraHealthLevels stays unloaded in that case.
        if (PlayerShipRef.SubShipRef.GetComponent<Challenger>() != null)
        {
            CurrentHealth = 1;
            MaxHealth = 1;
        }
        else
        {
            _extraHealthLevels = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.
             GetShopItemSpecs(ShopUpgradeType.ExtraHealth).Values;

            // The upgrade amount is added on top of whatever CurrentHealth and MaxHealth already
            // hold from HealthSystem.
            CurrentHealth += GetCurrentExtraHealth();
            MaxHealth += GetCurrentExtraHealth();
        }


        _invulnerabilityDurationLevels = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.
            GetShopItemSpecs(ShopUpgradeType.IncreaseInvulnerabilityDuration).Values;

        SingletonMonoBehaviour<UIGeneralHUD>.Instance.UpdateHealthUI(CurrentHealth, MaxHealth);
        // The ECS entity is created in PlayerShip.Awake, and every Awake runs before any Start, so
        // ManualEntityRef is set by now.
        PlayerShipRef.ManualEntityRef.Bind(gameObject).OnCollisionEnter += OnCollisionECS;
    }

    public bool IsInvulnerable() => _isInvulnerable;
    public float GetHaloTrembleDuration() => _haloTrembleDuration;


    public void AddInvulnerability()
    {
        InvulnerabilityCounter++;

        // A new hit during the blinking tail stops it; the setter has just turned the halo back
        // on, and the counter keeps invulnerability set.
        if (_haloIsTrembling)
        {
            StopCoroutine(_haloTrembling);
            _haloIsTrembling = false;
        }
    }

    public void ReduceInvulnerability()
    {

        InvulnerabilityCounter--;
        if (InvulnerabilityCounter == 0)
        {
            // Only the last remaining source starts the tail; while other timed sources are still
            // running, the count stays above zero.
            _haloTrembling = StartCoroutine(HaloTrembling());
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// Waits duration minus _haloTrembleDuration because the tremble tail adds that time back. For
    /// example, a duration of 2 with a 0.5 tremble waits 1.5 seconds and then blinks for 0.5, so
    /// protection lasts about 2 seconds in all.
    /// </summary>
    public IEnumerator BeingInvulnerableForTime(float duration, bool activateAllInvulnerabilityVFX)
    {

        AddInvulnerability();
        if (activateAllInvulnerabilityVFX)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraShakeForTime(_cameraShakeDuration, _cameraShakeAmount);
        }
        yield return new WaitForSeconds(duration - _haloTrembleDuration);
        ReduceInvulnerability();
    }

    private IEnumerator HaloTrembling()
    {
        _isInvulnerable = true;
        _haloIsTrembling = true;
        float timePassed = 0;

        // Toggles the halo once per interval; with a duration of 0.5 and an interval of 0.1 it
        // flips about five times before being forced off.
        while (timePassed < _haloTrembleDuration)
        {
            _invulnerabilityHalo.SetActive(!_invulnerabilityHalo.activeSelf);
            yield return new WaitForSeconds(_haloTrembleInterval);
            timePassed += _haloTrembleInterval;
        }
        _invulnerabilityHalo.SetActive(false);
        _haloIsTrembling = false;
        _isInvulnerable = false;
    }

    public float GetUpgradeScreenInvulDuration() => _upgradeInvulnerabilityDuration;

    public override void TakeDamage(DamageInfo dmgInfo)
    {
        // Either form of invulnerability drops the hit entirely, including the got-hit event,
        // sound and rumble.
        if (_isInvulnerable) return;
        if (HiddenInvulnerabilityCounter > 0) return;

        // Raised for every hit that gets through, even a zero-damage one; the damaged event that
        // drives PlayerShip's speed boost fires only for positive damage.
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnPlayerGotHit(dmgInfo);

        var wasDamaged = dmgInfo.DamageAmount > 0;

        if (wasDamaged)
        {
            SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnPlayerWasDamaged();
        }

        CurrentHealth -= dmgInfo.DamageAmount;
        SingletonMonoBehaviour<UIGeneralHUD>.Instance.UpdateHealthUI(CurrentHealth, MaxHealth);

        //DIE
        if (CurrentHealth <= 0)
        {
            Die(dmgInfo);
        }
        else if (wasDamaged)
        {
            // Critical voice line when one health is left, warning otherwise.
            if (CurrentHealth == 1)
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                    SingletonMonoBehaviour<AudioFiles>.Instance.CriticalVO);
            }
            else
            {
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
                SingletonMonoBehaviour<AudioFiles>.Instance.WarningVO);
            }


            // Only a damaging hit the player survives starts invulnerability, with camera shake;
            // after Die the object is inactive and could not run the coroutine.
            StartCoroutine(BeingInvulnerableForTime(GetCurrentInvulnerabilityDuration(), true));
        }

        // Hit sound and rumble still play after a fatal hit, since this code runs after Die as
        // well.
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(
            SingletonMonoBehaviour<AudioFiles>.Instance.PlayerShipHit);

        if (SingletonMonoBehaviour<GameSettings>.Instance.Options.Rumble == ToggleOption.On)
        {
            SingletonMonoBehaviour<GamepadManager>.Instance.PlayRumble(SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad,
                0.5f, 0.5f, 0.25f);
        }
    }

    IEnumerator HandleGameOver()
    {
        yield return null;

        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DestroyAllEnemyShips(true);

        yield return new WaitForSeconds(0.1f);

        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DestroyLoot();
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DestroyProjectiles();

        SingletonMonoBehaviour<GeometrySurvivor_Border>.Instance.gameObject.SetActive(false);
    }

    public override void Die(DamageInfo dmgInfo)
    {
        // Guards against dying twice, since the object is deactivated below and later hits or
        // collisions may still call in.
        if (!gameObject.activeSelf)
        {
            return;
        }

        SingletonMonoBehaviour<WaveSpawner>.Instance.gameObject.SetActive(false);

        // The ECS entity is destroyed and the reference cleared; OnCollisionECS is kept away from
        // it by its activeSelf check, and PlayerShip's Update and LateUpdate stop once this object
        // is deactivated.
        PlayerShipRef.ManualEntityRef.Destroy();
        PlayerShipRef.ManualEntityRef = null;

        gameObject.SetActive(false);

        // The game-over coroutine runs on GameBoot because this object has just been deactivated,
        // and Unity cannot start coroutines on an inactive object.
        SingletonMonoBehaviour<GameBoot>.Instance.StartCoroutine(HandleGameOver());

        // The grid color is read before the GridColorEffectManager component is destroyed on the
        // next line.
        SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.PlayShipDeathEffect(transform.position,
            GetComponent<GridColorEffectManager>().Data.Color);

        Destroy(GetComponent<GridColorEffectManager>());

        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShips.Clear();

        SingletonMonoBehaviour<UI_Manager>.Instance.ShowDefeat();
    }

    /// <summary>
    /// Level 0 is the default when the profile has no record of the upgrade; needs
    /// _invulnerabilityDurationLevels loaded in Start, and PlayerShip's speed boost uses the same
    /// duration.
    /// </summary>
    public float GetCurrentInvulnerabilityDuration()
    {
        var invulDurationUpgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.
            GetShopUpgradeData(ShopUpgradeType.IncreaseInvulnerabilityDuration);

        int lvl = 0;
        if (invulDurationUpgradeData != null)
        {
            lvl = invulDurationUpgradeData.CurrentLevel;
        }

        return _invulnerabilityDurationLevels[lvl];
    }

    /// <summary>
    /// Adds one health. Past PLAYER_HEALTH_LIMIT the increment is undone and the UI is not
    /// refreshed, so at 10 with a limit of 10 health stays 10. Otherwise, going above MaxHealth
    /// either raises MaxHealth with it (5/5 becomes 6/6) or is clamped back (5/5 stays 5/5).
    /// </summary>
    public void IncreaseHealth(bool surpassMaxHealth)
    {
        CurrentHealth++;

        if (CurrentHealth > PLAYER_HEALTH_LIMIT)
        {
            CurrentHealth--;
            return;
        }

        if (CurrentHealth > MaxHealth)
        {
            if (surpassMaxHealth)
            {
                MaxHealth++;
            }
            else
            {
                CurrentHealth = MaxHealth;
            }
        }

        SingletonMonoBehaviour<UIGeneralHUD>.Instance.UpdateHealthUI(CurrentHealth, MaxHealth);
    }

    private void OnCollisionECS(Unity.Entities.Entity otherEntity)
    {

        if (!gameObject.activeSelf)
        {
            return;
        }

        // An enemy ship entity takes one damage and the player takes one; other entities are
        // ignored.
        if (PlayerShipRef.ManualEntityRef.HelperIsEntityEnemyShip(otherEntity))
        {
            SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToShip(otherEntity, new DamageInfo(1, true, string.Empty));
            TakeDamage(new DamageInfo(1, false, string.Empty));
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The enemy component is looked up on the collider's parents, so hits on a child collider
        // of an enemy still count.
        EnemyShip enemyShip = collision.collider.GetComponentInParent<EnemyShip>();

        if (enemyShip != null)
        {

            // The player takes the enemy sub-ship's own damage, and the enemy takes the fixed
            // impact damage.
            TakeDamage(enemyShip.SubshipRef.Damage);
            enemyShip.TakeDamage(damageToEnemyOnImpact);
        }
    }

    /// <summary>
    /// Extra health values are floats rounded to whole health; index 0 is the default when the
    /// profile has no data.
    /// </summary>
    private int GetCurrentExtraHealth()
    {
        var healthUpgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.
            GetShopUpgradeData(ShopUpgradeType.ExtraHealth);

        if (healthUpgradeData == null)
        {
            return Mathf.RoundToInt(_extraHealthLevels[0]);
        }
        else
        {
            return Mathf.RoundToInt(_extraHealthLevels[healthUpgradeData.CurrentLevel]);
        }

    }
}
