/*
 * Drives the in-run upgrade, victory and defeat screens and the game speed around them. A level-up
 * calls RequestUpgradeScreen, which counts pending requests; ShowUpgrades and the
 * ShowDelayedUpgrades coroutine zoom the camera, ease TimeController.UpgradeMenuModifier down and
 * then to 0, pick up to three upgrades from CreateRandomList_6SlotVersion and fade the screen in.
 * Input from Update, or sent from outside through OnButtonDown, moves the selection, rerolls or
 * picks. HideUpgrades and HideUpgradeAndPlay ease the speed back to 1, then either reopen the
 * screen for the next pending request or drop the player's invulnerability. Victory and defeat
 * screens fade in from states cached in Start and close on the main action, which opens the
 * statistics.
 */
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using static KawaseBlur;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_Manager : SingletonMonoBehaviour<UI_Manager>
{
    [Header("Upgrade Screen")]
    public GameObject UpgradeScreen;
    [SerializeField]
    private Sprite[] _selectedSprites;
    
    public GameObject UpgradeSlotsLayout;
    public TMP_Text ConsoleButtons;
    /// <summary>
    /// Row of owned-upgrade icons: UpdateSlotIcons puts the icon of the i-th current upgrade on
    /// child 1 of entry i, and hides the last entry when the sub ship has no Wonder component.
    /// </summary>
    public Transform[] SlotIcons;
    public Canvas RootCanvas;

    /// <summary>
    /// Index of the highlighted child of UpgradeSlotsLayout. OnButtonDown clamps it to the leading
    /// run of active slots, and ShowDelayedUpgrades resets it to 1 for three choices or 0
    /// otherwise.
    /// </summary>
    [SerializeField]
    private int _selectedIndex;
    private PlayerUpgradesHandler _upgradeHandler;
    
    /// <summary>
    /// Candidate pool for each roll. CreateRandomList_6SlotVersion copies it into a new list, so
    /// its filtering never shortens this array.
    /// </summary>
    public ShipUpgrades[] AllUpgrades;
    public ShipUpgrades[] DemoUpgrades;

    [Header("Victory - Defeat")]
    public GameObject DefeatScreen;
    public GameObject VictoryScreen;

    /// <summary>
    /// Curve and length, in unscaled seconds, of the ease from the current Time.timeScale down to
    /// SlodownMinimumTimeScale before the screen opens. The length also drives the camera zoom and
    /// is passed with OnUIStartAppearing.
    /// </summary>
    public InterpolationTypeId SlowdownToUpgradeInterpolation = InterpolationTypeId.SineEaseOut;
    public float SlowDownToUpgradeLength = 0.4f;
    public float ZoomInUpgradeAmount = 4f;
    /// <summary>
    /// Modifier value the slow-down ends at and the speed-up in HideUpgradeAndPlay starts from.
    /// </summary>
    public float SlodownMinimumTimeScale = 0.2f;
    public InterpolationTypeId SpeedupToUpgradeInterpolation = InterpolationTypeId.SineEaseOut;
    public float SpeedupToUpgradeLength = 0.4f;

    private UIPauseMenu _pauseMenu;
    private PlayerHealth _healthRef;
    private Sprite _previousSprite;
    private int _previousSelectedIndex;
    /// <summary>
    /// Rerolls left this run. InitializeReroll replaces the starting 1 in Start, and each reroll
    /// spends one.
    /// </summary>
    private int _currentRerollAttempts = 1;
    /// <summary>
    /// Snapshots of each screen's child objects taken in Start, handed to
    /// UIScreenFader.PrepareToFadeIn every time that screen is shown.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_Upgrade = new List<UIScreenFader.StoredUIObject>();
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_Victory = new List<UIScreenFader.StoredUIObject>();
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects_Defeat = new List<UIScreenFader.StoredUIObject>();
    /// <summary>
    /// _upgradeScreenIsInteractive gates input and turns true only after most of the fade-in.
    /// _upgradeScreenIsEnabled stays true from the first opening until the last pending request
    /// closes, across rerolls and chained requests.
    /// </summary>
    bool _upgradeScreenIsInteractive;
    bool _upgradeScreenIsEnabled;
    /// <summary>
    /// Count of level-ups waiting for the screen. Only the step from 0 to 1 opens it; each close
    /// takes one off and reopens the screen while any remain.
    /// </summary>
    int _numberOfRequestsForUpgradeScreen;
    /// <summary>
    /// Keeps the relative zoom from stacking when the screen reopens without closing, as on a
    /// reroll.
    /// </summary>
    private bool _camIsZoomIn;
    /// <summary>
    /// Per-shop-level reroll counts, where index 0 is the default.
    /// </summary>
    float[] _rerollAttemptLevels;

    string _wordUpgrade = "";
    string _wordReroll = "";

    private void Start()
    {
        //We cache it out here for the first time to make sure it doesn't translate the data into the level scene
        UpgradeScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(UpgradeScreen, CachedStoredObjects_Upgrade);
        DefeatScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(DefeatScreen, CachedStoredObjects_Defeat);
        VictoryScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(VictoryScreen, CachedStoredObjects_Victory);

        // Resets the modifier to normal speed so the run starts unslowed.
        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 1;

        _previousSprite = UpgradeSlotsLayout.transform.GetChild(_selectedIndex).GetComponentInChildren<Image>().sprite;

        _pauseMenu = GetComponent<UIPauseMenu>();

        _upgradeHandler = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerUpgradesHandler>();

        _healthRef = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>();

        // Sets the reroll budget before UpdateWords below prints it through SetConsoleButtons.
        InitializeReroll();

        UpdateWords();
        // Rebuilds the prompt whenever the language changes; OnDestroy removes the handler.
        LocalizationManager.LocalizationChanged += UpdateWords;

        // The survival event only switches music and clears sound effects here. The victory screen
        // itself opens through ShowVictory.
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnPlayerHasSurvivedFor20Min.Add(PrepareVictoryScreen);
    }

    /// <summary>
    /// Refreshes the cached localized words and the prompt font, then rebuilds the prompt text in
    /// the new language.
    /// </summary>
    void UpdateWords()
    {
        _wordUpgrade = LocalizationManager.Localize(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Upgrade.TextKey);
        _wordReroll = LocalizationManager.Localize(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Reroll.TextKey);
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        SetConsoleButtons();
    }

    /// <summary>
    /// Reads the per-level values of the reroll shop item and rounds the one for the saved shop
    /// level to whole attempts. Example: values {1, 2, 3} with a saved level of 2 give 3 rerolls.
    /// With no saved data for the item, the default at index 0 stays.
    /// </summary>
    void InitializeReroll()
    {
        _rerollAttemptLevels = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.IncreaseRerollAttempts).Values; //We get all the extra values
        _currentRerollAttempts = Mathf.RoundToInt(_rerollAttemptLevels[0]); //default
        //We request the data about the percentages refund
        PlayerProfile.ShopUpgradeData cachedShopData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.IncreaseRerollAttempts);

        if (cachedShopData != null)
        {
            // CurrentLevel is used directly as an index, so it must lie within the Values array.
            _currentRerollAttempts = Mathf.RoundToInt(_rerollAttemptLevels[cachedShopData.CurrentLevel]);
        }
    }

    /// <summary>
    /// Turns keyboard presses into the same HotkeyId calls a pad sends, so both paths share
    /// OnButtonDown. Left, right and reroll are exclusive within a frame and checked in that order.
    /// The confirm keys are checked separately and can fire in the same frame.
    /// </summary>
    void HandleUpgradeInput()
    {
        Keyboard currentKeyboard = Keyboard.current;
        // With no keyboard connected (pad-only play) the pad's buttons arrive through OnButtonDown alone.
        if (currentKeyboard == null) return;

        if (currentKeyboard.aKey.wasPressedThisFrame || currentKeyboard.leftArrowKey.wasPressedThisFrame)
        {
            OnButtonDown(HotkeyId.MoveLeft);
        }
        else if (currentKeyboard.dKey.wasPressedThisFrame || currentKeyboard.rightArrowKey.wasPressedThisFrame)
        {
            OnButtonDown(HotkeyId.MoveRight);
        }
        else if (Input.GetKeyDown(KeyCode.Y))
        {
            OnButtonDown(HotkeyId.ThirdActionButton);
        }

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            OnButtonDown(HotkeyId.MainActionButton);
        }
    }

    /// <summary>
    /// Marks only the child at _selectedIndex as selected and clears all others, inactive slots
    /// included. It runs every interactive frame and once after the slots are filled.
    /// </summary>
    void UpdateSelectedUI()
    {
        for (int i = 0; i < UpgradeSlotsLayout.transform.childCount; i++)
        {
            if (i == _selectedIndex)
            {
                UpgradeSlotsLayout.transform.GetChild(i).GetComponent<UIVampireUpgradeSlot>().SetSelectedState(true);
            }
            else
            {
                UpgradeSlotsLayout.transform.GetChild(i).GetComponent<UIVampireUpgradeSlot>().SetSelectedState(false);
            }
        }
    }

    /// <summary>
    /// True while any level-up is waiting or on screen, including during the fade-out before the
    /// count drops.
    /// </summary>
    public bool UpgradeScreenIsRequested()
    {
        return _numberOfRequestsForUpgradeScreen > 0;
    }

    public bool IsVisible()
    {
        if (VictoryScreen.activeSelf) { return true; }
        if (DefeatScreen.activeSelf) { return true; }
        if (UpgradeScreen.activeSelf) { return true; }
        return false;
    }

    /// <summary>
    /// Single entry point for keyboard and pad actions. Nothing happens while the loading screen
    /// shows. Victory or defeat take priority over the upgrade screen, and upgrade actions count
    /// only once _upgradeScreenIsInteractive is set.
    /// </summary>
    public void OnButtonDown(HotkeyId id)
    {
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsVisible()) 
        {
            return;
        }

        if (VictoryScreen.activeSelf || DefeatScreen.activeSelf)
        {
            switch (id)
            {
                case HotkeyId.MoveLeft:
                case HotkeyId.MoveRight:
                case HotkeyId.Menu:
                    //Play a sound
                    break;
                case HotkeyId.MainActionButton:
                    {
                        // Restores normal speed before leaving for the statistics view.
                        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 1;
                        HideVictoryDefeat();
                        SingletonMonoBehaviour<UIStatistics>.Instance.ShowStatistics(true);
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    }
                    break;
            }
        }
        else if (_upgradeScreenIsInteractive)
        {
            #region Assessing Max Possibilities
            // Counts active slots from the left and stops at the first inactive one, since slots
            // are filled in order. Example: active, active, inactive gives 2, so the right edge is
            // index 1.
            int visibleSlots = 0;
            for (int i = 0; i < UpgradeSlotsLayout.transform.childCount; i++)
            {
                if (!UpgradeSlotsLayout.transform.GetChild(i).gameObject.activeSelf) { break; }
                visibleSlots++;
            }
            #endregion

            #region Assessing Change of State
            int previousIndex = _selectedIndex;
            #endregion

            switch (id)
            {
                case HotkeyId.MoveLeft:
                    {
                        // Stepping past the left edge clamps to 0 and plays no sound or tween.
                        _selectedIndex -= 1;
                        if (_selectedIndex < 0)
                        {
                            _selectedIndex = 0;
                        }
                        else
                        {
                            // SetUpdate(true) runs the tweens independent of Time.timeScale, so
                            // they still play while the game is slowed. The selected slot grows
                            // slightly and the one left behind returns to size 1.
                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                            if (previousIndex != _selectedIndex)
                            {
                                UpgradeSlotsLayout.transform.GetChild(previousIndex).transform.DOScale(1,0.1f).SetEase(Ease.OutSine).SetUpdate(true);
                            }

                            UpgradeSlotsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.005f, 0.1f).SetEase(Ease.OutSine).SetUpdate(true);
                        }
                    }
                    break;
                case HotkeyId.MoveRight:
                    {
                        _selectedIndex += 1;
                        // Example with 2 visible slots: from index 1, MoveRight gives 2, which
                        // clamps back to 1 with no sound or tween.
                        if (_selectedIndex >= visibleSlots)
                        {
                            _selectedIndex = visibleSlots - 1;
                        }
                        else
                        {
                            if (previousIndex != _selectedIndex)
                            {
                                UpgradeSlotsLayout.transform.GetChild(previousIndex).transform.DOScale(1, 0.1f).SetEase(Ease.OutSine).SetUpdate(true);
                            }

                            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                            UpgradeSlotsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.005f, 0.1f).SetEase(Ease.OutSine).SetUpdate(true);
                        }
                    }
                    break;
                case HotkeyId.MainActionButton: 
                    {
                          SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.LevelUpEnd);

                        // Only an active slot is picked, but the screen closes either way.
                        if (UpgradeSlotsLayout.transform.GetChild(_selectedIndex).gameObject.activeSelf)
                        {
                            UpgradeSlotsLayout.transform.GetChild(_selectedIndex).GetComponent<UIVampireUpgradeSlot>().OnPick();
                        }

                        // The pending count drops only after the speed-up in HideUpgradeAndPlay,
                        // so further level-ups reopen the screen.
                        HideUpgrades();
                    }
                    break;
                case HotkeyId.ThirdActionButton:
                    // A reroll spends one attempt and rebuilds the choices through ShowUpgrades
                    // without touching the request count. _upgradeScreenIsEnabled is still true,
                    // so no extra invulnerability is added, and _camIsZoomIn prevents a second
                    // zoom. Input stays off until the new fade-in.
                    if (_currentRerollAttempts > 0)
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                        _currentRerollAttempts--;
                        _upgradeScreenIsInteractive = false;
                        ShowUpgrades();
                    }
                    else
                    {
                        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                    }
                    break;
                case HotkeyId.Menu:
                case HotkeyId.SecondaryActionButton:
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing while paused. Victory and defeat take only Space and Return from the keyboard.
    /// The upgrade screen reads keys and refreshes highlights each frame, but only while
    /// interactive.
    /// </summary>
    void Update()
    {
        if (_pauseMenu.TimeIsPaused()) { return; }

        if (VictoryScreen.activeSelf || DefeatScreen.activeSelf)
        {
            {
                if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
                {
                    OnButtonDown(HotkeyId.MainActionButton);
                }
            }
        }
        else 
        {
            if (_upgradeScreenIsInteractive)
            {
                HandleUpgradeInput();
                UpdateSelectedUI();
            }
        }
    }

    /// <summary>
    /// Raises the handler's level, clears its XP and queues a screen as a normal level-up would.
    /// </summary>
    void ForceLevelUp_Debug()
    {
        _upgradeHandler.CurrentLevel++;
        _upgradeHandler.CurrentXP = 0;
        RequestUpgradeScreen();
    }

    /// <summary>
    /// Ends the session. Presence is updated only when a RichPresenceManager exists, every current
    /// upgrade is disabled, pooled sound effects are recycled at once, and ShowDefeatDelayed
    /// handles the HUD fade and the screen.
    /// </summary>
    public void ShowDefeat()
    {
        if (SingletonMonoBehaviour<RichPresenceManager>.Instance != null)
        {
            SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Statistics, null);
        }
        
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.GameOver);
        SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(SingletonMonoBehaviour<AudioFiles>.Instance.ShopTrack, 0f, true);
        SingletonMonoBehaviour<AudioSoundtrack>.Instance.gameObject.SetActive(false);

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnSessionEnded();

        foreach (ShipUpgrades upgrade in _upgradeHandler.CurrentShipUpgrades)
        {
            upgrade.Disable();
        }
        StartCoroutine(ShowDefeatDelayed());

        SingletonMonoBehaviour<SoundFXEngine>.Instance.RecycleAllNow();
    }

    /// <summary>
    /// Waits for the HUD fade-out coroutine, then two seconds. WaitForSeconds counts scaled time,
    /// unlike the WaitForSecondsRealtime used for the upgrade fade-in.
    /// </summary>
    IEnumerator ShowDefeatDelayed()
    {
        yield return StartCoroutine(SingletonMonoBehaviour<UIGeneralHUD>.Instance.FadingOutHUD());

        yield return new WaitForSeconds(2);
        SingletonMonoBehaviour<UIGeneralHUD>.Instance.GeneralUI.SetActive(false);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.GameOverVO);
        DefeatScreen.SetActive(true);
        // The screen is activated first, then PrepareToFadeIn restores its cached state before
        // FadeIn starts.
        DefeatScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(DefeatScreen, CachedStoredObjects_Defeat);
        DefeatScreen.GetComponent<UIScreenFader>().FadeIn(false);
    }

    /// <summary>
    /// Runs on the survival event: switches to the shop track, turns off the soundtrack object and
    /// recycles all sound effects.
    /// </summary>
    void PrepareVictoryScreen()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(SingletonMonoBehaviour<AudioFiles>.Instance.ShopTrack, 0f, true);
        SingletonMonoBehaviour<AudioSoundtrack>.Instance.gameObject.SetActive(false);

        SingletonMonoBehaviour<SoundFXEngine>.Instance.RecycleAllNow();
    }

    /// <summary>
    /// Shows the victory screen from its cached state. The music change is left to
    /// PrepareVictoryScreen.
    /// </summary>
    public void ShowVictory()
    {
        if (SingletonMonoBehaviour<RichPresenceManager>.Instance != null)
        {
            SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Statistics, null);
        }
        
        VictoryScreen.SetActive(true);
        VictoryScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(VictoryScreen, CachedStoredObjects_Victory);
        VictoryScreen.GetComponent<UIScreenFader>().FadeIn(true);
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.Victory);
    }

    /// <summary>
    /// Fades out whichever of the two screens is active; both are checked in one call.
    /// </summary>
    void HideVictoryDefeat()
    {
        if (VictoryScreen.activeSelf)
        {
            VictoryScreen.GetComponent<UIScreenFader>().FadeOut(true);
        }

        if (DefeatScreen.activeSelf)
        {
            DefeatScreen.GetComponent<UIScreenFader>().FadeOut(true);
        }
    }

    /// <summary>
    /// Builds the pool of offerable upgrades in passes over a copy of AllUpgrades. Each removal
    /// loop steps i back after RemoveAt, so the element shifted into slot i is checked too. An
    /// empty result makes ShowDelayedUpgrades fall back to the credits and bomb slots.
    /// </summary>
    public List<ShipUpgrades> CreateRandomList_6SlotVersion()
    {
        List<ShipUpgrades> allUpgradesCopied = new List<ShipUpgrades>(AllUpgrades);
        List<ShipUpgrades> currentUpgrades = _upgradeHandler.CurrentShipUpgrades;

        //First we change the ID for the ones that we already have
        for (int i = 0; i < currentUpgrades.Count; i++)
        {
            for (int j = 0; j < allUpgradesCopied.Count; j++)
            {
                if (allUpgradesCopied[j].ID == currentUpgrades[i].ID)
                {
                    // Swaps the catalog entry for the owned instance with the same ID, so the
                    // level checks below see the player's progress.
                    allUpgradesCopied[j] = currentUpgrades[i]; break;
                }
            }
        }

        //Remove weapons if we won't get a level up
        if (_upgradeHandler.CurrentLevel < _upgradeHandler.GetCurrentEvoThreshold())
        {
            for (int i = 0; i < allUpgradesCopied.Count; i++)
            {
                // A weapon one step from its maximum, such as level 4 of 5, is on its evolving
                // step. Every such weapon is dropped while CurrentLevel is below the evolution
                // threshold.
                if (allUpgradesCopied[i].UpgType == TypeUpgrade.Weapon && allUpgradesCopied[i].UpgradeLevel + 1 == allUpgradesCopied[i].MaxUpgrades)
                {
                    allUpgradesCopied.RemoveAt(i); i--;
                }
            }
        }

        //Remove the ones that need an evolution
        for (int i = 0; i < allUpgradesCopied.Count; i++)
        {
            // Even past the threshold, a weapon on its last step stays only when CanEvolve is set.
            if (allUpgradesCopied[i].UpgType == TypeUpgrade.Weapon &&
                allUpgradesCopied[i].UpgradeLevel + 1 == allUpgradesCopied[i].MaxUpgrades &&
                !allUpgradesCopied[i].CanEvolve) 
            {
                allUpgradesCopied.RemoveAt(i); i--;
            }
        }

        //Remove the ones that are already Maxed Out
        for (int i = 0; i < allUpgradesCopied.Count; i++)
        {
            // Example: UpgradeLevel 5 with MaxUpgrades 5 is removed here, while level 4 of 5
            // passes.
            if (allUpgradesCopied[i].UpgradeLevel == allUpgradesCopied[i].MaxUpgrades)
            {
                allUpgradesCopied.RemoveAt(i); i--;
            }
        }


        //Remove weapons if we have the limit or not
        if (_upgradeHandler.GetUpgradeTypeCount(TypeUpgrade.Weapon) == _upgradeHandler.MaxNumberOfWeapons)
        {
            // With all weapon slots full, weapons not yet created are removed, so only owned
            // weapons can level. Non-weapon upgrades stay.
            for (int i = 0; i < allUpgradesCopied.Count; i++)
            {
                if (allUpgradesCopied[i].UpgType == TypeUpgrade.Weapon && !allUpgradesCopied[i].IsCreated)
                {
                    allUpgradesCopied.RemoveAt(i); i--;
                }
            }
        }
        return allUpgradesCopied;
    }

    /// <summary>
    /// Counts a level-up. Only the first pending one opens the screen; later ones wait for
    /// HideUpgradeAndPlay to reopen it.
    /// </summary>
    public void RequestUpgradeScreen()
    {
        _numberOfRequestsForUpgradeScreen++;

        if (_numberOfRequestsForUpgradeScreen == 1)
        {
            ShowUpgrades();
        }
    }

    void ShowUpgrades()
    {
        // A dead player gets no screen.
        if (_healthRef.CurrentHealth <= 0) { return; }

        //Check if there's a randomizer
        Randomizer randomizerRef = SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Randomizer>();

        // With a Randomizer on the sub ship, the upgrade is applied at once and no screen opens.
        // The player gets the timed invulnerability a closing screen would give, and the request
        // comes off the count right away.
        if (randomizerRef != null)
        {
            randomizerRef.UpgradePlayerInstantly();
            _healthRef.StartCoroutine(_healthRef.BeingInvulnerableForTime(_healthRef.GetUpgradeScreenInvulDuration(), false));
            _numberOfRequestsForUpgradeScreen--;
            return;
        }
        else
        {
            // Invulnerability is added once per opening run. Rerolls and chained reopenings find
            // _upgradeScreenIsEnabled already true, which keeps this balanced with the single
            // ReduceInvulnerability in HideUpgradeAndPlay.
            if (!_upgradeScreenIsEnabled)
            {
                _healthRef.AddInvulnerability();
            }
        }

        //If None of those fits, we continue as normal
        SetConsoleButtons();
        // The prompt above is rebuilt so a reroll shows the attempts left. The icons show upgrades
        // picked since the last opening.
        UpdateSlotIcons();

        StartCoroutine(ShowDelayedUpgrades());

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnUIStartAppearing(SlowDownToUpgradeLength);
    }

    /// <summary>
    /// Clears every icon first, so entries past the current upgrade count stay empty, then fills
    /// icons in the order of CurrentShipUpgrades. That list must not be longer than SlotIcons.
    /// </summary>
    public void UpdateSlotIcons()
    {
        for (int i = 0; i < SlotIcons.Length; i++)
        {
            SlotIcons[i].GetChild(1).gameObject.SetActive(false);
        }

        if (SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Wonder>() == null)
        {
            SlotIcons[SlotIcons.Length - 1].gameObject.SetActive(false);
        }

        for (int i = 0; i < _upgradeHandler.CurrentShipUpgrades.Count; i++)
        {
            SlotIcons[i].GetChild(1).GetComponent<Image>().sprite = _upgradeHandler.CurrentShipUpgrades[i].Icon;
            SlotIcons[i].GetChild(1).gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// With a gamepad the prompt lists both the confirm and reroll buttons; otherwise it lists
    /// reroll only. The attempts left are appended as colored rich text, e.g. " (2)" for two
    /// rerolls.
    /// </summary>
    void SetConsoleButtons()
    {
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadActive())
        {
            ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS, GamepadButtonId.Y_or_TRIANGLE }, new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Upgrade.TextKey, SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Reroll.TextKey });
        }
        else 
        {
            ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.Y_or_TRIANGLE }, new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Reroll.TextKey });
        }
        ConsoleButtons.text += " (<color=#F2B13E>" + _currentRerollAttempts.ToString() + "</color>)";
    }

    /// <summary>
    /// Waits for any UIMutation window to close, zooms once and eases the speed down over unscaled
    /// time. Then it fills the slots and fades the screen in. Input is enabled after 85 percent of
    /// the fade-in, counted in real time.
    /// </summary>
    IEnumerator ShowDelayedUpgrades()
    {
        #region Must Not Interfere With Other UIs Windows and Pause Menu
        yield return new WaitWhile(()=>
        {
            return SingletonMonoBehaviour<UIMutation>.Instance.IsActive();
        });
        // Set here so every ShowUpgrades call until the final close skips adding invulnerability.
        _upgradeScreenIsEnabled = true;
        #region Moving The Camera
        if (!_camIsZoomIn)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_RelativeZoom(ZoomInUpgradeAmount, SlowDownToUpgradeLength);
            _camIsZoomIn = true;
        }
        #endregion

        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.LevelUp);
        #endregion

        #region Slowing Down The Game

        // Eases from the current Time.timeScale to the minimum over SlowDownToUpgradeLength
        // unscaled seconds, one step per frame.
        float timeScaleStarted = Time.timeScale;
        float timeScaleObj = SlodownMinimumTimeScale;
        float timeStarted = Time.unscaledTime;

        while (Time.unscaledTime < timeStarted + SlowDownToUpgradeLength)
        {
            SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = Interpolations.GetValue(timeScaleStarted, timeScaleObj, SlowdownToUpgradeInterpolation, timeStarted, SlowDownToUpgradeLength);
            yield return null;
        }
        #endregion

        #region Choosing The New Upgrades
        // If the player died during the slow-down, the screen is not shown and the modifier keeps
        // its last eased value.
        if (_healthRef.CurrentHealth <= 0) { yield break; }
        KawaseBlurEffect.SetActiveStatus(true);
        // The modifier drops to 0 for as long as the choices are shown.
        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 0;

        SingletonMonoBehaviour<UIGeneralHUD>.Instance.GeneralUI.SetActive(false);
        List<ShipUpgrades> allUpgradesCopied = CreateRandomList_6SlotVersion();
        List<ShipUpgrades> upgradesToDisplay = new List<ShipUpgrades>();

        // Nothing is left to offer, so every slot is hidden and slots 0 and 1 become the fixed
        // credits and bomb choices, with the first selected.
        if (allUpgradesCopied.Count == 0)
        {
            Debug.Log("Player maxed out all weapons");
            for (int i = 0; i < UpgradeSlotsLayout.transform.childCount; i++)
            {
                UpgradeSlotsLayout.transform.GetChild(i).gameObject.SetActive(false);
            }

            { //Special Upgrades - Credits
                SetupCreditsSlot();
            }

            //Special Upgrades - Explosion
            SetupExplosionSlot();
            _selectedIndex = 0;
        }
        else
        {
            // Draws up to three distinct upgrades; removing each pick from the pool prevents
            // duplicates. Example: 5 candidates give 3 picks, while 2 candidates give 2 and leave
            // the third slot hidden.
            int iters = Mathf.Min(3, allUpgradesCopied.Count);
            for (int i = 0; i < iters; i++)
            {
                int currentUpgrade = UnityEngine.Random.Range(0, allUpgradesCopied.Count);
                upgradesToDisplay.Add(allUpgradesCopied[currentUpgrade]);
                allUpgradesCopied.RemoveAt(currentUpgrade);
            }

            // All slots are hidden first, so a reroll with fewer choices leaves no stale slot
            // visible.
            for (int i = 0; i < UpgradeSlotsLayout.transform.childCount; i++)
            {
                UpgradeSlotsLayout.transform.GetChild(i).gameObject.SetActive(false);
            }

            for (int i = 0; i < upgradesToDisplay.Count; i++)
            {
                UpgradeSlotsLayout.transform.GetChild(i).gameObject.SetActive(true);
                UpgradeSlotsLayout.transform.GetChild(i).GetComponent<UIVampireUpgradeSlot>().UpdateDetails(upgradesToDisplay[i]);
            }


            // Three choices start on the middle slot; fewer start on the first.
            if (upgradesToDisplay.Count == 3)
            {
                _selectedIndex = 1;
            }
            else
            {
                _selectedIndex = 0;
            }
        }

        UpdateSelectedUI();

        SingletonMonoBehaviour<AudioManager>.Instance.StartShopMusic();
        UpgradeScreen.SetActive(true);
        UpgradeScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(UpgradeScreen, CachedStoredObjects_Upgrade);
        UpgradeScreen.GetComponent<UIScreenFader>().FadeIn(true);

        // Example: a 1 second fade-in enables input after 0.85 seconds.
        float fadeInDelays = UpgradeScreen.GetComponent<UIScreenFader>().FadeInLength * 0.85f;
        yield return new WaitForSecondsRealtime(fadeInDelays);
        _upgradeScreenIsInteractive = true;
        #endregion
    }

    /// <summary>
    /// Turns slot 0 into a credits reward of 50. The amount is also passed as DynamicInfo so the
    /// description can show it.
    /// </summary>
    void SetupCreditsSlot()
    {
        UpgradeSlotsLayout.transform.GetChild(0).gameObject.SetActive(true);
        UIVampireUpgradeSlot cachedSlot = UpgradeSlotsLayout.transform.GetChild(0).GetComponent<UIVampireUpgradeSlot>();

        //First we adjust the values
        const int quantityOfCreditsToEarn = 50;
        cachedSlot.CreditAmount = quantityOfCreditsToEarn;

        //Then we adjust the texts
        TextData titleData = new TextData(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Credits.TextKey, FontType.Primary);
        TextData descriptionData = new TextData("UpgradeUI.MaxedOutPlayer.Credits.Description", FontType.Secondary);
        descriptionData.DynamicInfo = new object[] { quantityOfCreditsToEarn };

        cachedSlot.UpdateDetails(titleData, descriptionData, UIVampireUpgradeSlot.MaxedOutPlayerSlotType.Credits);

    }

    /// <summary>
    /// Turns slot 1 into the bomb reward, with a radius of 26 set on the slot.
    /// </summary>
    void SetupExplosionSlot()
    {
        UpgradeSlotsLayout.transform.GetChild(1).gameObject.SetActive(true);
        UIVampireUpgradeSlot cachedSlot = UpgradeSlotsLayout.transform.GetChild(1).GetComponent<UIVampireUpgradeSlot>();

        //First we adjust the values
        const float explosionRadius = 26;
        cachedSlot.ExplosionRadius = explosionRadius;

        //Then we adjust the texts
        TextData titleData = new TextData(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Bomb.TextKey, FontType.Primary);
        TextData descriptionData = new TextData("UpgradeUI.MaxedOutPlayer.Bomb.Description", FontType.Secondary);

        cachedSlot.UpdateDetails(titleData, descriptionData, UIVampireUpgradeSlot.MaxedOutPlayerSlotType.Bomb);

    }

    /// <summary>
    /// Starts the modifier at the slow-down minimum rather than 0, so the speed-up eases from
    /// there. The resume event is skipped while the pause menu holds time.
    /// </summary>
    public void HideUpgrades()
    {
        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = SlodownMinimumTimeScale;
        SingletonMonoBehaviour<UIGeneralHUD>.Instance.GeneralUI.SetActive(true);
        _upgradeScreenIsInteractive = false;
        UpgradeScreen.GetComponent<UIScreenFader>().FadeOut(true);

        if (!SingletonMonoBehaviour<UIPauseMenu>.Instance.TimeIsPaused())
        {
            SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnGameSessionResuming(SpeedupToUpgradeLength);
        }

        StartCoroutine(HideUpgradeAndPlay());
    }

    /// <summary>
    /// Unzooms over 0.5 seconds and removes the blur and shop music. It then eases the modifier
    /// from the minimum to 1 over SpeedupToUpgradeLength unscaled seconds.
    /// </summary>
    IEnumerator HideUpgradeAndPlay()
    {
        float timeScaleStarted = SlodownMinimumTimeScale;
        float timeScaleObj = 1;
        float timeStarted = Time.unscaledTime;
        
        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 1f; //In case we accelerate halfway

        if (_camIsZoomIn)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_RelativeZoom(-ZoomInUpgradeAmount, 0.5f);
            _camIsZoomIn = false;
        }

        KawaseBlurEffect.SetActiveStatus(false);
        SingletonMonoBehaviour<AudioManager>.Instance.EndShopMusic();

        while (Time.unscaledTime < timeStarted + SpeedupToUpgradeLength)
        {
            SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = Interpolations.GetValue(timeScaleStarted, timeScaleObj, SpeedupToUpgradeInterpolation, timeStarted, SpeedupToUpgradeLength);
            yield return null;
        }

        // Sets exactly 1, since the last eased frame can stop short of it.
        SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 1;
        // The request comes off the count only now, so a level-up during the fade-out counts as
        // pending and reopens the screen.
        _numberOfRequestsForUpgradeScreen--;

        // Another pending level-up reopens the screen at once and keeps the invulnerability.
        // Otherwise the invulnerability from ShowUpgrades is removed and replaced by a timed one.
        if (_numberOfRequestsForUpgradeScreen > 0) { ShowUpgrades(); }
        else { 
            _healthRef.ReduceInvulnerability(); 
            _healthRef.StartCoroutine(_healthRef.BeingInvulnerableForTime(_healthRef.GetUpgradeScreenInvulDuration(), false)); //Set back to false the prepareToUpgrade
            _upgradeScreenIsEnabled = false;
        }
    }


    /// <summary>
    /// Restores normal speed when this manager is switched off, if a TimeController instance is
    /// still available.
    /// </summary>
    private void OnDisable()
    {
        if (SingletonMonoBehaviour<TimeController>.Instance != null)
        {
            SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier = 1;
        }
    }

    /// <summary>
    /// Unsubscribes from the static localization event so it stops calling into a destroyed
    /// manager.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        LocalizationManager.LocalizationChanged -= UpdateWords;
    }
}
