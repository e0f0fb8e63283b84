/*
 * Runs the pause screen. Showing it fades the contents in, turns on the blur and sets
 * TimeController's PauseMenuModifier to 0; hiding it undoes these, unless the options entry was
 * chosen. Awake captures the screen's graphics once, so every later fade restores their designed
 * alphas. Hotkeys move a clamped selection index, Update mirrors that index onto the child buttons
 * each frame, and the main action runs the selected entry.
 */
using static KawaseBlur;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections.Generic;

public class UIPauseMenu : SingletonMonoBehaviour<UIPauseMenu>
{
    [SerializeField] GameObject _pauseScreen;
    [SerializeField] GameObject _pauseButtonsLayout;

    int _selectedIndex;

    /// <summary>
    /// Captured once in Awake and handed to the fader on every show, so the list is never rebuilt
    /// from a screen that may be faded out at that moment.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new();

    public bool IsVisible() => _pauseScreen.activeSelf;
    public bool TimeIsPaused() => SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier == 0f;

    // ==========================================

    void Start()
    {
        SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier = 1f;
    }

    protected override void Awake()
    {
        base.Awake();

        // This must run while the screen still has its authored alphas. A capture taken after a
        // fade-out would store alpha 0, and every later fade-in would stay invisible.
        _pauseScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_pauseScreen, CachedStoredObjects);
    }

    void Update()
    {
        // Every child of the layout must carry a UIMenuButton, and only the child at
        // _selectedIndex ends up selected.
        for (int i = 0; i < _pauseButtonsLayout.transform.childCount; i++)
        {
            UIMenuButton uiButton = _pauseButtonsLayout.transform.GetChild(i).GetComponent<UIMenuButton>();

            uiButton.IsSelected = false;

            if (i == _selectedIndex)
            {
                uiButton.IsSelected = true;
            }
        }
    }

    public void ShowPauseMenu()
    {
        _pauseScreen.SetActive(true);
        // PrepareToFadeIn must come first because FadeIn uses the root and object list it stores.
        _pauseScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(_pauseScreen, CachedStoredObjects);
        _pauseScreen.GetComponent<UIScreenFader>().FadeIn();

        KawaseBlurEffect.SetActiveStatus(true);

        SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier = 0f;


        // ---------------------------------------------------------

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnUIStartAppearing(default);
    }

    void HidePauseScreen(bool resetTime = true)
    {
        _pauseScreen.GetComponent<UIScreenFader>().FadeOut();

        if (resetTime)
        {
            KawaseBlurEffect.SetActiveStatus(false);

            SingletonMonoBehaviour<TimeController>.Instance.PauseMenuModifier = 1f;

            // The resume event is raised only when UpgradeMenuModifier is also 1, so resetting the
            // pause modifier alone does not raise it.
            if (SingletonMonoBehaviour<TimeController>.Instance.UpgradeMenuModifier == 1f)
            {
                SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnGameSessionResuming(default);
            }
        }
    }

    public void OnButtonDown(HotkeyId id)
    {
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsVisible())
        {
            return;
        }

        switch (id)
        {
            case HotkeyId.MoveUp:
                _selectedIndex--;

                // Clamping returns before the sound plays. For example, index 0 becomes -1, is
                // reset to 0, and nothing plays.
                if (_selectedIndex < 0)
                {
                    _selectedIndex = 0;
                    return;
                }

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                break;

            case HotkeyId.MoveDown:
                _selectedIndex++;

                if (_selectedIndex >= _pauseButtonsLayout.transform.childCount)
                {
                    _selectedIndex = _pauseButtonsLayout.transform.childCount - 1;
                    return;
                }

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                break;

            case HotkeyId.MainActionButton:
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

                // _selectedIndex is not reset between shows, so the menu reopens on the last
                // selection. Entry 0 resumes, 1 reloads the Game scene, 2 opens options and 3
                // leaves to the menu.
                switch (_selectedIndex)
                {
                    case 0:
                        HidePauseScreen();
                        break;

                    case 1:
                        SingletonMonoBehaviour<SceneLoader>.Instance.Load("Game", "Game");
                        break;

                    case 2:
                        // Passing false fades the screen out but leaves the blur on and
                        // PauseMenuModifier at 0 while options are shown.
                        HidePauseScreen(false);
                        SingletonMonoBehaviour<OptionsManager>.Instance.Show();
                        break;

                    case 3:
                        SingletonMonoBehaviour<SceneLoader>.Instance.LoadMenuFromGame();
                        break;
                }

                break;

            case HotkeyId.SecondaryActionButton:
                HidePauseScreen();
                break;
        }
    }
}
