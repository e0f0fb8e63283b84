/*
 * Builds and runs an options menu. A static resolution table, grouped by refresh rate, feeds the
 * resolution and refresh-rate carousels. Each carousel or slider gets a Confirm callback that
 * writes the chosen value into GameSettings, and most callbacks also apply it at once to the
 * screen, the camera, quality settings or localization. Show rebuilds the list of active rows,
 * reloads every control from current state and fades the panel in with a blur, while Hide saves
 * settings and fades out. OnButtonDown moves a selection through the rows and tweens the panel
 * between precomputed positions so that a window of eight rows stays in view. LoadResolutions must
 * fill the table, because the coroutine started in Awake waits for it.
 */
using DG.Tweening;
using static KawaseBlur;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Assets.SimpleLocalization.Scripts.LocalizationManager;

public class OptionsManager : SingletonMonoBehaviour<OptionsManager>
{
    [SerializeField] private GameObject _root = null;
    [SerializeField] private Transform _panel = null;
    /// <summary>
    /// Shows the gamepad button hints that SetConsoleButtons builds.
    /// </summary>
    [SerializeField] private TMP_Text ConsoleButtons;

    [Header("String Carousel Refs")]
    [SerializeField] private UIOptions_Carousel_StringChoices _resolution;
    [SerializeField] private UIOptions_Carousel_StringChoices _refreshRate;

    [Header("String with Font Carousel Refs")]
    [SerializeField] private UIOptions_Carousel_StringWithFontChoices _language;

    [Header("Localized Choices Carousel Refs")]
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _vSync;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _displayMode;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _antialiasing;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _zoom;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _bloom;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _screenShake;
    [SerializeField] private UIOptions_Carousel_LocalizedChoices _distortion;

    [Header("Slider Refs")]
    [SerializeField] private UIOptions_Slider _music;
    [SerializeField] private UIOptions_Slider _sfx;

    [Header("Button Refs")]
    [SerializeField] private UIOptions_Button _switchSpecialButton;

    [Header("UI Navigation")]
    [SerializeField] private int _selectedIndex = 0;
    [SerializeField] private int _visibleUIOptionsIndex_bottom = 0;
    [SerializeField] private int _visibleUIOptionsIndex_top = 0;
    [SerializeField] private float _offsetScrollPositions;
    /// <summary>
    /// Entry i is the panel y that puts active row i at the top of the view.
    /// </summary>
    [SerializeField] private float[] _scrollPositions;

    /// <summary>
    /// Number of rows that fit in view, so the visible range spans top to top + 7.
    /// </summary>
    private const int NUMBER_OF_VISIBLE_UIOPTIONS = 8;
    private bool _isFirstInitialization = true;
    /// <summary>
    /// Rows under _panel that were active at the last Show, in child order.
    /// </summary>
    private List<UIHorizontalOptions> _activeOptions = new List<UIHorizontalOptions>();
    /// <summary>
    /// Object states captured in Awake and restored before each fade-in.
    /// </summary>
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    /// <summary>
    /// LoadResolutions fills this list. Afterwards index 0 holds the group for the monitor's
    /// current refresh rate when one matched, and every other group has at least three resolutions.
    /// The list is static and is not cleared before filling, so each call appends to what earlier
    /// calls stored.
    /// </summary>
    public static List<ResolutionWithRefreshrateData> AvailableRefreshRateGroups = new List<ResolutionWithRefreshrateData>();

    public static void LoadResolutions()
    {
        Resolution[] res = Screen.resolutions;
        Debug.Log($"Found {res.Length} resolutions");

        // Screen.resolutions lists the lowest sizes first, so reversing it makes each group, and
        // the resolution carousel, list the largest sizes first.
        System.Array.Reverse(res);

        // Groups resolutions by refresh rate with a linear search. A group is created the first
        // time its rate appears, so groups keep first-seen order: rates 60, 144, 60 give groups
        // [60: a, c] and [144: b].
        for (int i = 0; i < res.Length; i++)
        {
            int index = -1;
            for (int j = 0; j < AvailableRefreshRateGroups.Count; j++)
            {
                if (AvailableRefreshRateGroups[j].RefreshRate == res[i].refreshRate)
                {
                    index = j;
                    break;
                }
            }

            if (index == -1)
            {
                ResolutionWithRefreshrateData data = new ResolutionWithRefreshrateData();
                data.RefreshRate = res[i].refreshRate;
                data.AvailableResolutions.Add(res[i]);
                AvailableRefreshRateGroups.Add(data);
            }
            else
            {
                AvailableRefreshRateGroups[index].AvailableResolutions.Add(res[i]);
            }
        }

        int monitorRefreshRate = Screen.currentResolution.refreshRate;

        //move the monitor's current refresh rate to the front
        for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
        {
            if (AvailableRefreshRateGroups[i].RefreshRate == monitorRefreshRate)
            {
                ResolutionWithRefreshrateData temp = AvailableRefreshRateGroups[i];
                AvailableRefreshRateGroups.RemoveAt(i);
                AvailableRefreshRateGroups.Insert(0, temp);
                break;
            }
        }

        // filter out refresh rates with too few resolutions
        for (int i = 1; i < AvailableRefreshRateGroups.Count; i++)
        {
            if (AvailableRefreshRateGroups[i].AvailableResolutions.Count < 3)
            {
                AvailableRefreshRateGroups.RemoveAt(i);
                i--;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Records the starting state of the UI under _root, so that each Show can restore it with
        // PrepareToFadeIn.
        _root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_root, CachedStoredObjects);
        _switchSpecialButton.gameObject.SetActive(false);

        // no distortion option on last gen
        if (GameBoot.IsRunningOnLastGenHardware())
        {
            _distortion.gameObject.SetActive(false);
        }

        // The carousels are filled in a coroutine because the resolution groups may not be loaded
        // yet. Confirm callbacks are assigned at once, before any choices exist.
        StartCoroutine(InitializeStringCarousels());
        AssignConfirmEvents();
    }

    private IEnumerator InitializeStringCarousels()
    {
        // Waits until LoadResolutions has stored at least one resolution. Until then no carousel
        // is filled, the language carousel included.
        yield return new WaitWhile(() => AvailableRefreshRateGroups.Count == 0);

        if (AvailableRefreshRateGroups.Count > 0)
        {
            Debug.Log(AvailableRefreshRateGroups.Count);
            InitializeUI_Resolutions();
            InitializeUI_RefreshRates();
        }

        InitializeUI_Languages();
    }

    private void InitializeUI_Languages()
    {
        (string , TMP_FontAsset)[] values =new (string, TMP_FontAsset) [System.Enum.GetValues(typeof(SupportedLanguages)).Length];
        // Each entry pairs a language's own name with that language's secondary font.
        values[0] = ( "English", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.EN,FontType.Secondary ) );
        values[1] = ("Ελληνικά", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.EL, FontType.Secondary));
        values[2] = ("Français", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.FR, FontType.Secondary));
        values[3] = ("Italiano", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.IT, FontType.Secondary));
        values[4] = ("Deutsch", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.DE, FontType.Secondary));
        values[5] = ("Español", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.ES, FontType.Secondary));
        values[6] = ("日本語", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.JA, FontType.Secondary));
        values[7] = ("한국어", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.KO, FontType.Secondary));
        values[8] = ( "Português", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.PT, FontType.Secondary) );
        values[9] = ("Русский",  SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.RU, FontType.Secondary));
        values[10] = ("中文",    SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.ZH, FontType.Secondary) );
        values[11] = ("Nederlands", SingletonMonoBehaviour<LocalizationController>.Instance.GetFont(SupportedLanguages.NL, FontType.Secondary) );
        _language.UpdateAvailableChoices(values.ToList());
    }

    private void InitializeUI_RefreshRates()
    {
        List<string> availableRefreshRates = new List<string>();
        for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
        {
            // Labels follow group order, so a carousel index equals the group index used in
            // OnRefreshRateChanged. A group with rate 144 gets the label "144 Hz".
            string currentRefreshRate = AvailableRefreshRateGroups[i].RefreshRate.ToString() + " Hz";
            availableRefreshRates.Add(currentRefreshRate);
        }

        _refreshRate.UpdateAvailableChoices(availableRefreshRates);
    }

    private void InitializeUI_Resolutions()
    {
        List<string> availableResolutions = new List<string>();
        // Only group 0 supplies the sizes, so the size list stays the same whichever refresh rate
        // is chosen later.
        for (int i = 0; i < AvailableRefreshRateGroups[0].AvailableResolutions.Count; i++)
        {
            Resolution res = AvailableRefreshRateGroups[0].AvailableResolutions[i];
            string currentRes = res.width.ToString() + " x " + res.height.ToString();
            availableResolutions.Add(currentRes);
        }

        _resolution.UpdateAvailableChoices(availableResolutions);
    }

    private void AssignConfirmEvents()
    {
        // Each control calls its callback with its new index or slider value. The handlers cast
        // that number straight to an enum, so each carousel's choices must follow the enum's value
        // order.
        _resolution.Confirm = OnResolutionChanged;
        _refreshRate.Confirm = OnRefreshRateChanged;
        _displayMode.Confirm = OnDisplayModeChanged;
        _antialiasing.Confirm = OnAntialiasingChanged;
        _vSync.Confirm = OnVSyncChanged;
        _language.Confirm = OnLanguageChange;
        _zoom.Confirm = OnCameraZoomChanged;
        _bloom.Confirm = OnBloomChanged;
        _screenShake.Confirm = OnScreenShakeChanged;
        _music.Confirm = OnMusicChanged;
        _sfx.Confirm = OnSFXChanged;
        _switchSpecialButton.Confirm = OnSwitchController;
        _distortion.Confirm = OnDistortionChanged;
    }

    public bool IsVisible() { return _root.activeSelf; }

    public void Hide()
    {
        // Saving comes first so that every change made through the callbacks since Show is written
        // out. The callbacks themselves never call Save.
        SingletonMonoBehaviour<GameSettings>.Instance.Save();
        _root.GetComponent<UIScreenFader>().FadeOut(true);
        KawaseBlurEffect.SetActiveStatus(false);

        SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier = 1f;
    }

    public void Show()
    {
        // Navigation is rebuilt before SetConsoleButtons because that method reads
        // _activeOptions[_selectedIndex]. This needs at least one active row under _panel.
        InitializeNavigation();
        SetConsoleButtons();
        UILoad_ALL();

        // The root is activated first, then the states cached in Awake are restored, then the fade
        // starts.
        _root.SetActive(true);
        _root.GetComponent<UIScreenFader>().PrepareToFadeIn(_root, CachedStoredObjects);
        _root.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlurEffect.SetActiveStatus(true);
    }

    private void SetConsoleButtons()
    {
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        // Rows that apply on left or right have no Apply step, so they show only Back. Other rows
        // show Apply and Back.
        if (_activeOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
        {
            ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.B_or_CIRCLE }, new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Back.TextKey});
        }
        else
        {
            ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS, GamepadButtonId.B_or_CIRCLE },
            new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Apply.TextKey, SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Back.TextKey });
        }
    }

    private void UILoad_ALL()
    {
        UILoad_AudioSettings();
        UILoad_Graphics();
        UILoad_Language();
        UILoad_CameraZoom();
    }

    private void UILoad_AudioSettings()
    {
        _music.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolumeStep);
        _sfx.SetSlider(SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolumeStep);
    }

    private void UILoad_Graphics()
    {
        //display settings
        if (AvailableRefreshRateGroups.Count > 0)
        {
            // Selects the refresh-rate entry that matches the monitor's current rate, then the
            // resolution entry equal to the window's current size. If either has no match, that
            // carousel keeps its previous index.
            for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
            {
                ResolutionWithRefreshrateData refreshData = AvailableRefreshRateGroups[i];
                if (refreshData.RefreshRate == Screen.currentResolution.refreshRate)
                {
                    _refreshRate.SelectedIndex = i;

                    // The resolution carousel was built from group 0, so the entry is found there.
                    for (int j = 0; j < AvailableRefreshRateGroups[0].AvailableResolutions.Count; j++)
                    {
                        Resolution currentRes = AvailableRefreshRateGroups[0].AvailableResolutions[j];
                        if (currentRes.width == Screen.width &&
                            currentRes.height == Screen.height)
                        {
                            _resolution.SelectedIndex = j;
                            break;
                        }
                    }
                    break;
                }
            }
        }

        //setup graphics
        UniversalAdditionalCameraData urpCamera = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.gameObject.GetComponent<UniversalAdditionalCameraData>();
        // Each cast treats the carousel index as the enum or integer it mirrors. For example,
        // vSyncCount 1 selects choice 1.
        _antialiasing.SelectedIndex = (int)urpCamera.antialiasing;
        _vSync.SelectedIndex = QualitySettings.vSyncCount;
        _displayMode.SelectedIndex = (int)Screen.fullScreenMode;
        _bloom.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Bloom;
        _screenShake.SelectedIndex = (int)SingletonMonoBehaviour<WorldCameraManager>.Instance.ScreenShake;
        _distortion.SelectedIndex = (int)SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Distortion;
    }

    private void UILoad_Language()
    {
        // Language is the current language code from LocalizationManager. It is turned into the
        // enum, whose numeric value is the carousel index.
        _language.SelectedIndex = (int)Helpers.StringToEnum<SupportedLanguages>(Language);
    }

    private void UILoad_CameraZoom()
    {
        _zoom.SelectedIndex = (int)SingletonMonoBehaviour<WorldCameraManager>.Instance.CurrentZoomLevel;
    }

    public void OnAntialiasingChanged(int antiAliasingModeIndex)
    {
        // Quality is forced to High only when the mode actually changes. The mode is stored in
        // settings either way.
        AntialiasingMode newAntialiasingMode = (AntialiasingMode)antiAliasingModeIndex;
        UniversalAdditionalCameraData urpCamera = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.gameObject.GetComponent<UniversalAdditionalCameraData>();
        if (urpCamera.antialiasing != newAntialiasingMode)
        {
            urpCamera.antialiasing = newAntialiasingMode;
            urpCamera.antialiasingQuality = AntialiasingQuality.High;
        }
        Debug.Log("Antialising changed to: " + urpCamera.antialiasing.ToString());
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Antialiasing = newAntialiasingMode;
    }

    public void OnBloomChanged(int newOnOffIndex)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Bloom = (ToggleOption)newOnOffIndex;
        // Besides storing the toggle, applies it to the bloom volume weights right away.
        SingletonMonoBehaviour<BloomController>.Instance.ToggleVolumeWeights((ToggleOption)newOnOffIndex);
    }

    public void OnScreenShakeChanged(int newOnOffIndex)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.ScreenShake = (ToggleOption)newOnOffIndex;
        SingletonMonoBehaviour<WorldCameraManager>.Instance.ScreenShake = (ToggleOption)newOnOffIndex;
    }

    public void OnDistortionChanged(int newOnOffIndex)
    {
        // This handler only stores the value; nothing here applies it.
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.Distortion = (ToggleOption)newOnOffIndex;
    }

    public void OnMusicChanged(float newMusicVolume)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.MusicVolumeStep = newMusicVolume;
    }

    public void OnSFXChanged(float newSfxVolume)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Audio.SoundVolumeStep = newSfxVolume;
    }

    public void OnResolutionChanged(int newResolutionIndex)
    {
        // The index picks the size from group 0, which the carousel was built from, and the group
        // for the current refresh rate gives the rate.
        if (AvailableRefreshRateGroups.Count > 0)
        {
            for (int i = 0; i < AvailableRefreshRateGroups.Count; i++)
            {
                // If no group has the current refresh rate, nothing is applied.
                if (AvailableRefreshRateGroups[i].RefreshRate == Screen.currentResolution.refreshRate)
                {
                    Resolution newRes = AvailableRefreshRateGroups[0].AvailableResolutions[newResolutionIndex];
                    Screen.SetResolution(newRes.width, newRes.height, Screen.fullScreenMode, AvailableRefreshRateGroups[i].RefreshRate);
                    return;
                }
            }
        }
    }

    public void OnRefreshRateChanged(int newRefreshRateIndex)
    {
        if (AvailableRefreshRateGroups.Count > 0)
        {
            // Keeps the current size and display mode and switches to the chosen group's rate. The
            // index maps straight to a group because the labels were built in group order.
            Screen.SetResolution(
                Screen.width,
                Screen.height,
                Screen.fullScreenMode,
                AvailableRefreshRateGroups[newRefreshRateIndex].RefreshRate);
        }
        // Screen.SetResolution takes effect at the end of the frame, so this log can still show
        // the previous rate.
        Debug.Log("Refresh rate changed to: " + Screen.currentResolution.refreshRate.ToString());
    }

    public void OnDisplayModeChanged(int displayModeIndex)
    {
        // Changes only the display mode. The index is cast to FullScreenMode, so the carousel's
        // choices must follow that enum's order.
        Screen.SetResolution(Screen.width, Screen.height, (FullScreenMode)displayModeIndex, Screen.currentResolution.refreshRate);
    }

    public void OnVSyncChanged(int newValue)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.VSyncCount = newValue;
        QualitySettings.vSyncCount = newValue;
        Debug.Log("VSync changed to: " + QualitySettings.vSyncCount.ToString());
    }

    public void OnLanguageChange(int newLanguage)
    {
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Language = (SupportedLanguages)newLanguage;
        SingletonMonoBehaviour<LocalizationController>.Instance.SetLocalization((SupportedLanguages)newLanguage);
        // Rebuilds the button hints so their text and font follow the new language.
        SetConsoleButtons();
        Debug.Log("change lang");
        SingletonMonoBehaviour<GameSettings>.Instance.Options.UserHasChangeLanguage = true;
    }

    public void OnCameraZoomChanged(int newZoom)
    {
        // Stores the zoom level and applies it to the following camera's base zoom at once.
        SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraZoom = (CameraZoomLevel)newZoom;
        SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_SetBaseZoom((CameraZoomLevel)newZoom);
    }

    public void OnSwitchController()
    {

    }

    private void InitializeNavigation()
    {
        _selectedIndex = 0;
        _visibleUIOptionsIndex_top = 0;
        _visibleUIOptionsIndex_bottom = (NUMBER_OF_VISIBLE_UIOPTIONS - 1);

        _activeOptions.Clear();
        // Only rows active at Show time can be navigated, so rows hidden in Awake, such as
        // distortion on last-gen hardware, are skipped and indices count active rows only.
        for (int i = 0; i < _panel.childCount; i++)
        {
            if (_panel.GetChild(i).gameObject.activeSelf)
            {
                _activeOptions.Add(_panel.GetChild(i).GetComponent<UIHorizontalOptions>());
            }
        }

        // Scroll positions are computed once, on the first Show, from the layout at that moment.
        // Later Shows reuse them.
        if (_isFirstInitialization)
        {
            _isFirstInitialization = false;

            // One position per possible top row. With 8 visible rows and 11 active ones there are
            // 11 - 8 + 1 = 4 positions, and there is at least one when every row fits.
            _scrollPositions = new float[Mathf.Max(1, (_activeOptions.Count - NUMBER_OF_VISIBLE_UIOPTIONS + 1))];
            // One scroll step is the height of the music row's first child minus the absolute
            // layout spacing. Position i is the start y plus i steps, so a start of 0, height 60
            // and spacing 10 give 0, 50, 100, 150.
            _offsetScrollPositions = _music.transform.GetChild(0).GetComponent<RectTransform>().rect.height - Mathf.Abs(_panel.GetComponent<VerticalLayoutGroup>().spacing);
            _scrollPositions[0] = _panel.GetComponent<RectTransform>().anchoredPosition.y;
            for (int i = 1; i < _scrollPositions.Length; i++)
            {
                _scrollPositions[i] = _scrollPositions[i - 1] + _offsetScrollPositions;
            }
        }

        // Every Show snaps the panel back to the top, matching the reset of the selection and the
        // visible range above.
        _panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _scrollPositions[0]);
    }

    private void Update()
    {
        // Each frame unselects every row and reselects the chosen one, so the highlight follows
        // _selectedIndex without tracking the previous row.
        for (int i = 0; i < _activeOptions.Count; i++)
        {
            _activeOptions[i].SetToUnselected();
            if (i == _selectedIndex)
            {
                _activeOptions[_selectedIndex].SetToSelected();
            }
        }
    }

    public void OnButtonDown(HotkeyId id)
    {
        switch (id)
        {
            case HotkeyId.MoveLeft:
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _activeOptions[_selectedIndex].Move_Left();

                    // Rows that auto-confirm apply the new choice as soon as it moves. Other rows
                    // wait for the main action button.
                    if (_activeOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
                    {
                        _activeOptions[_selectedIndex].OnConfirm();
                    }
                }
                break;
            case HotkeyId.MoveRight:
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _activeOptions[_selectedIndex].Move_Right();

                    if (_activeOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
                    {
                        _activeOptions[_selectedIndex].OnConfirm();
                    }
                }
                break;
            case HotkeyId.MoveUp:
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _selectedIndex--;
                    bool wasMovingUp = true;
                    // Moving up from row 0 clamps to 0 and counts as no move, so the window does
                    // not scroll.
                    if (_selectedIndex < 0)
                    {
                        _selectedIndex = 0;
                        wasMovingUp = false;
                    }

                    bool canMoveTopScrollDown = _visibleUIOptionsIndex_top > 0;
                    // The window scrolls up one row when the selection lands on the current top
                    // row and a row exists above it. With top 2 and bottom 9, selecting row 2
                    // gives top 1 and bottom 8 and tweens to _scrollPositions[1].
                    if (_selectedIndex == _visibleUIOptionsIndex_top && canMoveTopScrollDown && wasMovingUp)
                    {
                        _visibleUIOptionsIndex_bottom--;
                        _visibleUIOptionsIndex_top--;
                        if (_visibleUIOptionsIndex_top < 0)
                        {
                            _visibleUIOptionsIndex_top = 0;
                        }

                        // SetUpdate(true) runs the tween on unscaled time, so scrolling still
                        // works while the game is paused.
                        _panel.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true);
                    }
                }
                break;
            case HotkeyId.MoveDown:
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _selectedIndex++;

                    bool wasMovingDown = true;
                    if (_selectedIndex > _activeOptions.Count - 1)
                    {
                        wasMovingDown = false;
                        _selectedIndex = _activeOptions.Count - 1;
                    }

                    bool canMoveBottomScrollDown = _visibleUIOptionsIndex_bottom < _activeOptions.Count - 1;
                    // Mirrors the up case: landing on the bottom row scrolls down one when a row
                    // lies below it. With 11 rows, top 0 and bottom 7, selecting row 7 gives top 1
                    // and bottom 8. Top never passes Count - 8, which is the last index of
                    // _scrollPositions when the row count matches the first Show.
                    if (_selectedIndex == _visibleUIOptionsIndex_bottom && canMoveBottomScrollDown && wasMovingDown)
                    {
                        _visibleUIOptionsIndex_top++;
                        _visibleUIOptionsIndex_bottom++;
                        if (_visibleUIOptionsIndex_bottom > _activeOptions.Count - 1)
                        {
                            _visibleUIOptionsIndex_bottom = _activeOptions.Count - 1;
                        }
                        _panel.GetComponent<RectTransform>().DOAnchorPosY(_scrollPositions[_visibleUIOptionsIndex_top], 0.3f).SetUpdate(true);
                    }
                }
                break;
            case HotkeyId.MainActionButton:
                // Auto-confirm rows were already applied on left or right, so the main button
                // confirms only the other rows.
                if (!_activeOptions[_selectedIndex].AutoConfirmWhenMoveLeftRight)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                    _activeOptions[_selectedIndex].OnConfirm();
                }
                break;
            case HotkeyId.SecondaryActionButton:
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                // Closing through Hide also saves the settings.
                Hide();
                break;
            default:
                break;
        }

        // Hints are refreshed after every button, since the newly selected row may differ in
        // auto-confirm.
        SetConsoleButtons();
    }

    /// <summary>
    /// One refresh rate and the resolutions reported at it, in the order LoadResolutions added
    /// them.
    /// </summary>
    public class ResolutionWithRefreshrateData
    {
        public int RefreshRate;
        public List<Resolution> AvailableResolutions = new List<Resolution>();
    }

    /// <summary>
    /// Builds the result by concatenation and puts a space before each uppercase letter after the
    /// first character. "ScreenShake" becomes "Screen Shake" and "HDRMode" becomes "H D R Mode".
    /// The first character is read with no check, so the input must be non-empty.
    /// </summary>
    public static string AddSpaceAfterCapitalLetter(string words)
    {
        string result = string.Empty;
        result += words[0].ToString();
        for (int i = 1; i < words.Length; i++)
        {
            if (char.IsUpper(words[i]))
            {
                result += " ";
            }
            result += words[i].ToString();
        }
        return result;
    }
}
