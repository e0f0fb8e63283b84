/*
 * Runs a grid-style ship selection screen driven by hotkey callbacks. Awake takes a snapshot of
 * the canvas's object states, and each Show resets them from it before fading in. Show also turns
 * on the blur, selects the first slot and draws the gamepad hints. OnButtonDown moves
 * _selectedIndex across the children of _buttonsLayout, treated as rows of ItemsPerRow, or it
 * picks or closes; after any of these it redraws the selection, description and hints.
 * ToggleButtonsBasedOnAvailability sets each slot's state from the active profile, and Hide either
 * loads the game or fades out and reactivates the previous menu object.
 */
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using static KawaseBlur;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChooseShipMenu : SingletonMonoBehaviour<ChooseShipMenu>
{
    [SerializeField] GameObject _chooseShipCanvas;
    [SerializeField] GameObject _buttonsLayout;

    /// <summary>
    /// Up and down moves change _selectedIndex by this many children, so 5 treats five slots as one
    /// row.
    /// </summary>
    public int ItemsPerRow = 5;

    [SerializeField] LocalizeTextTMP _title;
    [SerializeField] LocalizeTextTMP _description;
    public TMP_Text CoinCostUI;
    public TMP_Text Coins;

    [SerializeField] TMP_Text ConsoleButtons;

    [SerializeField] Image BigIconRef;

    /// <summary>
    /// Filled once in Awake and reused by every Show to restore the canvas before it fades in.
    /// </summary>
    List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();
    public bool IsVisible()
    {
        return _chooseShipCanvas.gameObject.activeSelf;
    }
    protected override void Awake()
    {
        base.Awake();

        _chooseShipCanvas.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_chooseShipCanvas,CachedStoredObjects);
    }
    public void Show()
    {        
        _chooseShipCanvas.SetActive(true);
        _chooseShipCanvas.GetComponent<UIScreenFader>().PrepareToFadeIn(_chooseShipCanvas, CachedStoredObjects);
        _chooseShipCanvas.GetComponent<UIScreenFader>().FadeIn(true);
        KawaseBlurEffect.SetActiveStatus(true);

        SetDefaultLayout();
        SetConsoleButtons();
    }

    /// <summary>
    /// True between MainActionButton down and up; OnButtonDown sets it and OnButtonUp clears it.
    /// </summary>
    public bool MainActionButtonIsPressed;
    
    public void Hide(bool loadGame = false)
    {
        // The profile is flagged as changed on both paths, before the early return for loading.
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();

        // Loading the game returns early and skips turning off the blur and fading out the canvas.
        if(loadGame == true)
        {
            SingletonMonoBehaviour<SceneLoader>.Instance.LoadGameFromMenu();
            return;
        }
        KawaseBlurEffect.SetActiveStatus(false);
        _chooseShipCanvas.GetComponent<UIScreenFader>().FadeOut(true);

        //Re-activate the previous menu, the Select SaveFileMenu...
        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Index into the children of _buttonsLayout, kept between 0 and childCount - 1 by the clamps
    /// in OnButtonDown.
    /// </summary>
    int _selectedIndex = 0;
    void SetDefaultLayout()
    {        
        // Selects and describes slot 0, and the index is reset to 0 below, so the view and
        // _selectedIndex agree after Show.
        var uiElement = MoveSelectedUI(0);
        UpdateDescriptionUI(uiElement);

        //Buttons can be locked, we need to set the gemsCost next to the name of the subship...
        ToggleButtonsBasedOnAvailability();

        _selectedIndex = 0;
    }

    public void ToggleButtonsBasedOnAvailability()
    {
        // An unlocked slot becomes available. A locked slot becomes pickable only when both its
        // coin cost and its survival requirement are met, and unpickable otherwise.
        var allButtons = _buttonsLayout.GetComponentsInChildren<UIChooseShipSlot>();
        for (int i = 0; i < allButtons.Length; i++)
        {
            if(allButtons[i].IsLocked == false)
            {
                allButtons[i].ChangeTo_Available();
                continue;
            }

            //this subship is locked, we need to check if the player has enough coins to buy it...
            bool hasEnoughCoin = allButtons[i].Cost <= SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency;
            // The requirement is multiplied by 60 before the comparison, so a value of 5 needs a
            // LongestTimeAlive of at least 300.
            bool completedGoal = (allButtons[i].WaveReachedRequirement * 60) <= SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.LongestTimeAlive;
            if (hasEnoughCoin && completedGoal)
            {
                allButtons[i].ChangeTo_Pickable();
            }
            else
            {                
                allButtons[i].ChangeTo_Unpickable();
            }
        }
    }

    private void Update()
    {
        // The coin text and font are refreshed every frame while the canvas is active, so currency
        // and language changes show without a separate call.
        if(_chooseShipCanvas.activeSelf == true)
        {
            Coins.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
            Coins.text = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency.ToString();
        }
    }

    void SetConsoleButtons()
    {
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);


        ConsoleButtons.text = GameBoot.HelperBuildButtonUI(
                new GamepadButtonId[] { GamepadButtonId.A_or_CROSS, GamepadButtonId.B_or_CIRCLE },
                new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Choose.TextKey, SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Back.TextKey });
    }

    public void OnButtonDown(HotkeyId id)
    {
        // While the loading screen is visible, input is ignored entirely, including the redraw at
        // the end.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.IsVisible() == true)
        {
            return;            
        }
            
        switch (id)
        {
            // Every move is clamped at the ends of the child list, and a clamped move plays no
            // sound or pulse. For example, MoveLeft at index 0 stays at 0 silently.
            case HotkeyId.MoveLeft:
                _selectedIndex--;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = 0;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                    //Effects
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.02f, .1f).SetEase(Ease.OutBack);
                    // The pulse scales the slot to 1.02 over 0.1 s, then back to 1 after a 0.1 s
                    // delay, so the two tweens run one after the other.
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1f, .1f).SetEase(Ease.OutElastic).SetDelay(.1f);

                }
                break;
            case HotkeyId.MoveRight:
                _selectedIndex++;
                if (_selectedIndex > _buttonsLayout.transform.childCount - 1)
                {
                    _selectedIndex = _buttonsLayout.transform.childCount - 1;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                    //Effects
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.02f, .1f).SetEase(Ease.OutBack);
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1f, .1f).SetEase(Ease.OutElastic).SetDelay(.1f);
                }
                break;
            case HotkeyId.MoveUp:
                _selectedIndex -= ItemsPerRow;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = 0;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                    //Effects
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.02f, .1f).SetEase(Ease.OutBack);
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1f, .1f).SetEase(Ease.OutElastic).SetDelay(.1f);
                }
                break;
            case HotkeyId.MoveDown:
                // A clamped move can still change the selection. With 12 slots and ItemsPerRow 5,
                // MoveDown at index 8 gives 13, which is clamped to 11, so the selection lands on
                // the last slot without sound. MoveUp at index 3 gives -2, which is clamped to 0.
                _selectedIndex += ItemsPerRow;
                if (_selectedIndex > _buttonsLayout.transform.childCount - 1)
                {
                    _selectedIndex = _buttonsLayout.transform.childCount - 1;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);

                    //Effects
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1.02f, .1f).SetEase(Ease.OutBack);
                    _buttonsLayout.transform.GetChild(_selectedIndex).transform.DOScale(1f, .1f).SetEase(Ease.OutElastic).SetDelay(.1f);
                }
                break;
            case HotkeyId.MainActionButton:
                MainActionButtonIsPressed = true;

                //Try to pick if it's available...
                var picked = _buttonsLayout.transform.GetChild(_selectedIndex).GetComponent<UIChooseShipSlot>().OnPick();
                if (picked)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                }
                
                break;
            case HotkeyId.SecondaryActionButton:
                //In this case its cancel button...
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                // Hide runs with loadGame false, so this returns to the previous menu; the redraw
                // below still runs afterwards.
                Hide();
                break;
            case HotkeyId.ThirdActionButton:
                break;
            default:
                break;
        }

        // This runs for every hotkey, including those the switch ignores, so the selected slot,
        // description and hints are redrawn from _selectedIndex each time.
        var selectedShipSlot = MoveSelectedUI(_selectedIndex);
        UpdateDescriptionUI(selectedShipSlot);
        SetConsoleButtons();


    }

    public void OnButtonUp(HotkeyId id)
    {
        switch (id)
        {
            case HotkeyId.MainActionButton:
                MainActionButtonIsPressed = false;
                break;
            default:
                break;
        }
    }

    public void UpdateDescriptionUI(UIChooseShipSlot subShipSlot)
    {
        _title.UpdateTextAndApply(subShipSlot.Title);
        // Only Sandbox and TimeCrawler have DynamicInfo filled from their sub-ship components
        // here; other ships keep whatever DynamicInfo they already hold.
        if(subShipSlot.ShipId == SubShipType.Sandbox)
        {
            subShipSlot.Description.DynamicInfo = new object[]
            {
                SingletonMonoBehaviour<PlayerProfile>.Instance.GetSubShip( SubShipType.Sandbox).GetComponent<Sandbox>().RegeneratingHealthDuration
            };
        }
        else if (subShipSlot.ShipId == SubShipType.TimeCrawler)
        {
            // Converts the timescale factor into a percent change: a factor of 0.9 gives (0.9 - 1)
            // * 100 = -10.
            float slowDownPerBullet = (SingletonMonoBehaviour<PlayerProfile>.Instance.GetSubShip(SubShipType.TimeCrawler).GetComponent<TimeCrawler>().TimescaleModifier - 1f) * 100f;
            subShipSlot.Description.DynamicInfo = new object[]
            {
                slowDownPerBullet
            };
        }

        _description.UpdateTextAndApply(subShipSlot.Description);

        // The cost is shown only for locked slots. For unlocked slots the text is cleared and its
        // parent container is hidden.
        if(subShipSlot.IsLocked == true)
        {
            CoinCostUI.transform.parent.gameObject.SetActive(true);

            CoinCostUI.text = subShipSlot.Cost.ToString();
        }
        else
        {
            CoinCostUI.text = string.Empty;
            CoinCostUI.transform.parent.gameObject.SetActive(false);
        }

        BigIconRef.sprite = subShipSlot._iconShip.sprite;
    }

    /// <summary>
    /// Clears the selected look from every child, then sets it on the child at selectedIndex and
    /// returns that child. Every child needs a UIChooseShipSlot, and the index must be in range.
    /// </summary>
    UIChooseShipSlot MoveSelectedUI(int selectedIndex)
    {
        
        for (int i = 0; i < _buttonsLayout.transform.childCount; i++)
        {
            _buttonsLayout.transform.GetChild(i).GetComponent<UIChooseShipSlot>().SetToUnselected();
        }

        var uiElement = _buttonsLayout.transform.GetChild(selectedIndex).GetComponent<UIChooseShipSlot>();
        uiElement.SetToSelected();

        return uiElement;
    }



}
