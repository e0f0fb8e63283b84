/*
 * Singleton mutation screen that, after the upgrade screen closes, upgrades one random unmutated
 * weapon. Show starts a coroutine that waits for the upgrade UI, makes the player invulnerable,
 * zooms the camera in, ramps TimeController.MutationScreenModifier down to 0 and fades the screen
 * in. OnButtonDown with the main action calls HideScreen, which mutates the chosen weapon and runs
 * a coroutine that damages nearby enemies, zooms back out, fades out, ramps the modifier back to 1
 * and then restores invulnerability. _mutationScreenIsActive covers the span from the end of the
 * wait until hiding finishes.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class UIMutation : SingletonMonoBehaviour<UIMutation>
{
    [SerializeField]
    public GameObject _mutationScreen = null;
    [SerializeField]
    private Assets.SimpleLocalization.Scripts.LocalizeTextTMP _title = null;
    [SerializeField]
    private Assets.SimpleLocalization.Scripts.LocalizeTextTMP _description = null;
    [SerializeField]
    private GameObject _pickupVfxPrefab;
    [SerializeField]
    private GameObject _spriteIcon;

    private PlayerUpgradesHandler _upgradesHandler = null;
    private ShipUpgrades _weaponToMutate;
    
    private bool _slowMotionIsRunning;
    private PlayerHealth _healthRef;

    private bool _camIsZoomIn;
    public float SlowDownToUpgradeLength = 0.4f;
    public float ZoomInUpgradeAmount = 4.0f;
    private bool _mutationScreenIsActive;

    public TMPro.TextMeshProUGUI ConsoleButtons;

    public bool IsActive()
    {
        return _mutationScreenIsActive;
    }

    /// <summary>
    /// Input is accepted only once the screen is shown and no modifier ramp is in progress.
    /// </summary>
    public bool IsReadyForInput()
    {
        return _mutationScreen.activeSelf && !_slowMotionIsRunning;
    }

    // Start is called before the first frame update
    void Start()
    {
        _upgradesHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        _healthRef = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>();     
        // Caches the fader's stored object state once; PrepareToFadeIn reuses the same list each
        // time the screen opens.
        _mutationScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_mutationScreen, CachedStoredObjects);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnButtonDown(HotkeyId id)
    {
        // Input is ignored while the loading screen is visible.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsVisible()) return;

        if (id == HotkeyId.MainActionButton)
        {
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.AcquireMutationEnd);
            HideScreen();
        }
    }

    void SetConsoleButtons()
    {        
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS},new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Continue.TextKey });
    }

    public void Show(float delay = 0.0f)
    {
        SetConsoleButtons();
        StartCoroutine(HoldUntilUpgradeScreenIsFinished(delay));
    }

    IEnumerator HoldUntilUpgradeScreenIsFinished(float delay)
    {
        // WaitForSeconds counts scaled time, so the delay stretches while time is slowed.
        if (delay > 0) 
        {
            yield return new WaitForSeconds(delay);
        }
        
        //Wait until upgrade screen is close
        yield return new WaitWhile(() => SingletonMonoBehaviour<UI_Manager>.Instance.UpgradeScreenIsRequested() || SingletonMonoBehaviour<UI_Manager>.Instance.IsVisible());

        _mutationScreenIsActive = true;

        _healthRef.AddInvulnerability();        

        // The flag pairs each relative zoom-in with exactly one zoom-out in HidingScreen, so a
        // repeated Show does not zoom in twice.
        if (!_camIsZoomIn)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_RelativeZoom(ZoomInUpgradeAmount, SlowDownToUpgradeLength);
            _camIsZoomIn = true;
        }

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.AcquireMutation);

        // Ramps the modifier from its current value to 0 over 0.5 s; the screen is activated only
        // after the ramp finishes.
        yield return SlowMotionEffect(
            SingletonMonoBehaviour<TimeController>.Instance.MutationScreenModifier, 
            0f, 
            0.5f
            );

        _mutationScreen.SetActive(true);
        _mutationScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(_mutationScreen, CachedStoredObjects);
        _mutationScreen.GetComponent<UIScreenFader>().FadeIn(true);
        // Chooses the weapon here; HideScreen relies on _weaponToMutate having been set by this
        // call.
        UpdateWeaponUI();

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnUIStartAppearing(0.0f);
    }

    private void UpdateWeaponUI()
    {
        _weaponToMutate = PickWeaponToMutate();

        _title.Clear();
        _title.UpdateTextAndApply(_weaponToMutate.Title);
        
        _description.UpdateTextAndApply(_weaponToMutate.MutationDescription);
        _spriteIcon.GetComponent<Image>().sprite = _weaponToMutate.Icon;
    }
    
    private void HideScreen()
    {
        _weaponToMutate.Mutate();
        StartCoroutine(HidingScreen());
    }

    IEnumerator HidingScreen()
    {
        float radius = 10;
        //VFX warp at the center of screen
        SingletonMonoBehaviour<PoolingManager>.Instance.Play(PoolingManager.PoolId.Warp_Green, SingletonMonoBehaviour<PlayerShip>.Instance.transform.position, Quaternion.identity, Vector3.one * radius * 2f);

        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(SingletonMonoBehaviour<PlayerShip>.Instance.transform.position, radius + 0.5f, 1, true, WeaponId.ActivatableBomb);

        if (_camIsZoomIn)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_RelativeZoom(-ZoomInUpgradeAmount, 0.5f);
            _camIsZoomIn = false;
        }       

        _mutationScreen.GetComponent<UIScreenFader>().FadeOut(true);
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);

        // Ramps back to 1 over 0.7 s. The session resume event fires only if neither the upgrade
        // UI nor the pause menu has taken over in the meantime.
        yield return SlowMotionEffect(
            SingletonMonoBehaviour<TimeController>.Instance.MutationScreenModifier,
            1f,
            0.7f
            );

        if (!SingletonMonoBehaviour<UI_Manager>.Instance.IsVisible() && !SingletonMonoBehaviour<UIPauseMenu>.Instance.IsVisible())
        {
            SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnGameSessionResuming(0.0f);
        }

        // Releases the invulnerability added in the show coroutine and grants a timed one, so the
        // player stays protected just after play resumes.
        _healthRef.ReduceInvulnerability();
        _healthRef.StartCoroutine(_healthRef.BeingInvulnerableForTime(_healthRef.GetUpgradeScreenInvulDuration(), false));
        _mutationScreenIsActive = false;
    }

    /// <summary>
    /// Linearly interpolates the modifier from A to B over the duration on unscaled time, so the
    /// ramp runs in real time whatever the time scale. The final assignment lands exactly on B,
    /// because the loop can end short of it. A is the value passed when the coroutine is created.
    /// </summary>
    IEnumerator SlowMotionEffect(float A, float B, float duration)
    {
        _slowMotionIsRunning = true;
        float timeStarted = Time.unscaledTime;
        while (Time.unscaledTime < timeStarted + duration)
        {
            SingletonMonoBehaviour<TimeController>.Instance.MutationScreenModifier = Interpolations.GetValue(A, B, InterpolationTypeId.Linear, timeStarted, duration, 0);
            yield return null;
        }
        SingletonMonoBehaviour<TimeController>.Instance.MutationScreenModifier = B;
        _slowMotionIsRunning = false;
    }

    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    private ShipUpgrades PickWeaponToMutate()
    {
        List<ShipUpgrades> availableWeaponsToMutate = new List<ShipUpgrades>();

        foreach (ShipUpgrades u in _upgradesHandler.CurrentShipUpgrades)
        {
            if (u.UpgType == TypeUpgrade.Weapon && !u.IsMutated)
            {
                availableWeaponsToMutate.Add(u);
            }
        }

        // Random.Range with ints excludes the upper bound, so with three candidates the index is
        // 0, 1 or 2. At least one weapon must be unmutated, or the indexing throws.
        int random = UnityEngine.Random.Range(0, availableWeaponsToMutate.Count);
        return availableWeaponsToMutate[random];
    }
}
