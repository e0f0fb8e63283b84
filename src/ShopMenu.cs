/*
 * Runs a gamepad-driven upgrade shop. Show gathers the active upgrade slots under the buttons
 * layout into a list, fades the canvas in and selects the first slot. OnButtonDown then moves a
 * selection index through that list as a grid, and can buy, refund everything or close the shop.
 * Every input ends by re-highlighting the selected slot and rewriting the side panel: title,
 * next-level cost, one step's bonus, level dots and icon. Slot availability is recomputed from the
 * profile's meta currency after layout and after refunds, and Update keeps the coin counter
 * current each frame.
 */
using DG.Tweening;
using Microsoft.Win32;
using NaughtyAttributes;
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static UIScreenFader;

public class ShopMenu : SingletonMonoBehaviour<ShopMenu>
{
    [SerializeField] private GameObject _shopCanvas;
    [SerializeField] private GameObject _buttonsLayout;
    [SerializeField] private TMP_Text Coins;
    [SerializeField] Assets.SimpleLocalization.Scripts.LocalizeTextTMP _title;
    [SerializeField] Assets.SimpleLocalization.Scripts.LocalizeTextTMP _description;
    [SerializeField] private TMP_Text _coinCostUI;
    [SerializeField] private TMP_Text ConsoleButtons, ConsoleButtonsRight;

    [SerializeField] Image _bigIcon;
    public GameObject ActiveItemUpgradeLayoutRoot;
    /// <summary>
    /// Snapshot of the canvas's objects taken in Awake and passed back to PrepareToFadeIn on every
    /// Show.
    /// </summary>
    private List<StoredUIObject> CachedStoredObjects = new List<StoredUIObject>();
    /// <summary>
    /// Grid width used only by MoveUp and MoveDown, which jump the selection index by this many
    /// slots so that a vertical move lands on the slot above or below.
    /// </summary>
    public int ItemsPerRow = 5;

    /// <summary>
    /// Holds only the slots that were active when Show ran, in child order. _selectedIndex indexes
    /// this list, and refunds and availability checks touch only these slots.
    /// </summary>
    private List<UIShopUpgradeSlot> _activeShopUpgrades = new List<UIShopUpgradeSlot>();
    private int _selectedIndex;
    #region Visibility
    public bool IsVisible()
    {
        return _shopCanvas.gameObject.activeSelf;
    }
    #endregion
    protected override void Awake()
    {
        base.Awake();

        _shopCanvas.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_shopCanvas, CachedStoredObjects);
    }
    public void Show()
    {
        _activeShopUpgrades.Clear();
        // Rebuilt on every Show so that slots activated or deactivated since the last opening are
        // picked up. Inactive children are skipped, so list indices can differ from child indices.
        for(int i = 0; i < _buttonsLayout.transform.childCount; i++)
        {
            if(_buttonsLayout.transform.GetChild(i).gameObject.activeSelf)
            {
                _activeShopUpgrades.Add(_buttonsLayout.transform.GetChild(i).GetComponent<UIShopUpgradeSlot>());
            }
        }

        _shopCanvas.SetActive(true);

        _shopCanvas.GetComponent<UIScreenFader>().PrepareToFadeIn(_shopCanvas, CachedStoredObjects);
        _shopCanvas.GetComponent<UIScreenFader>().FadeIn(true);

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);

        // Reads the slot at index 0, so it depends on the list filled above.
        SetDefaultLayout();
        SetConsoleButtons();
    }

    public void Hide()
    {
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        _shopCanvas.GetComponent<UIScreenFader>().FadeOut(true);
        // Re-enables the main menu scene object as the shop closes, and flags the profile as
        // changed after any purchases or refunds made while the shop was open.
        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.gameObject.SetActive(true);
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
    }

    private void SetDefaultLayout()
    {
        // Moves the highlight to the first slot, and the index is set afterwards so navigation
        // also starts from 0.
        UIShopUpgradeSlot upgradeSlot = MoveSelectedUI(0);
        UpdateDescriptionUI(upgradeSlot);
        ToggleUpgradesBasedOnAvailability();
        _selectedIndex = 0;
    }
    /// <summary>
    /// Sets each active slot to one of three states. A slot is maxed when its level equals
    /// MaxLevel; otherwise it is pickable or unpickable depending on whether the profile's meta
    /// currency covers the next level's cost.
    /// </summary>
    public void ToggleUpgradesBasedOnAvailability()
    {
        // disable slot that are maxed. and enable those who are not max
        UIShopUpgradeSlot[] upgrades = _activeShopUpgrades.ToArray();

        for (int i = 0; i < upgrades.Length; i++)
        {
            if (upgrades[i].MaxLevel == upgrades[i].CurrentLevel)
            {
                upgrades[i].ChangeTo_MaxLevel();
            }
            else
            {
                // CostPerLevel is indexed by the current level, so it gives the price of the next
                // level. With costs [10, 20, 40], level 2 and 35 coins, 40 > 35 makes the slot
                // unpickable. For this reason CostPerLevel needs at least MaxLevel entries.
                int index = upgrades[i].CurrentLevel;
                bool hasEnough = (upgrades[i].CostPerLevel[index] <= SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency);
                if(hasEnough == true)
                {
                    upgrades[i].ChangeTo_Pickable();
                }
                else if(hasEnough == false)
                {
                    upgrades[i].ChangeTo_Unpickable();
                }
            }
        }
    }
    /// <summary>
    /// Refreshes the coin counter every frame while the shop is open, including its font. It
    /// therefore follows currency changes and language switches without any explicit call.
    /// </summary>
    private void Update()
    {
        if (_shopCanvas.activeSelf == true)
        {
            Coins.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
            Coins.text = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency.ToString();
        }
    }
    /// <summary>
    /// Builds the gamepad prompt strings. The left label pairs A/Cross with upgrade; the right
    /// label pairs Y/Triangle with refund all and B/Circle with back. The font is reapplied for the
    /// current language.
    /// </summary>
    private void SetConsoleButtons()
    {
        ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS },
            new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Upgrade.TextKey });

        ConsoleButtonsRight.text = GameBoot.HelperBuildButtonUI(
            new GamepadButtonId[] { GamepadButtonId.Y_or_TRIANGLE, 
                GamepadButtonId.B_or_CIRCLE},
            new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_RefundAll.TextKey,
                SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Back.TextKey} );

        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        ConsoleButtonsRight.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
    }
    /// <summary>
    /// Left and right step one slot, and up and down step ItemsPerRow slots; all four clamp the
    /// index to the ends of the list. A move that hits the clamp plays no sound or pulse but can
    /// still change the selection: with 7 slots, ItemsPerRow 5 and index 3, MoveDown gives 8, which
    /// is clamped to 6.
    /// </summary>
    public void OnButtonDown(HotkeyId id)
    {
        switch (id)
        {
            case HotkeyId.MoveLeft:
                _selectedIndex -= 1;
                if (_selectedIndex < 0)
                {
                    _selectedIndex = 0;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    // Quick scale pulse: the slot grows to 1.02 over 0.1 s, then a second tween,
                    // delayed by 0.1 s, returns it to 1 just as the first one ends.
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1.02f, 0.1f).SetEase(Ease.OutQuad);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1f, 0.1f).SetEase(Ease.InQuad).SetDelay(0.1f);
                }
                break;

            case HotkeyId.MoveRight:
                _selectedIndex += 1;
                if (_selectedIndex > _activeShopUpgrades.Count - 1)
                {
                    _selectedIndex = _activeShopUpgrades.Count - 1;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1.02f, 0.1f).SetEase(Ease.OutQuad);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1f, 0.1f).SetEase(Ease.InQuad).SetDelay(0.1f);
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
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1.02f, 0.1f).SetEase(Ease.OutQuad);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1f, 0.1f).SetEase(Ease.InQuad).SetDelay(0.1f);
                }
                break;

            case HotkeyId.MoveDown:
                _selectedIndex += ItemsPerRow;
                if (_selectedIndex > _activeShopUpgrades.Count - 1)
                {
                    _selectedIndex = _activeShopUpgrades.Count - 1;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1.02f, 0.1f).SetEase(Ease.OutQuad);
                    _activeShopUpgrades[_selectedIndex].transform.DOScale(1f, 0.1f).SetEase(Ease.InQuad).SetDelay(0.1f);
                }
                break;

            case HotkeyId.MainActionButton:   
                // OnPick reports whether the pick went through; here only the choice of sound
                // depends on that result.
                if (_activeShopUpgrades[_selectedIndex].OnPick() == false)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UIErrorClip);
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                }
                break;

            case HotkeyId.SecondaryActionButton:

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                Hide();
                break;

            case HotkeyId.ThirdActionButton:

                // refund all
                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                RefundAll();
                break;
        }

        // Runs for every hotkey, handled or not, so the highlight, description and prompts follow
        // the current index and the slot's level after a pick or refund.
        UIShopUpgradeSlot upgradeSlot = MoveSelectedUI(_selectedIndex);
        UpdateDescriptionUI(upgradeSlot);
        SetConsoleButtons();
    }

    /// <summary>
    /// Returns the full price paid for each slot's levels: the costs of levels 0 to CurrentLevel -
    /// 1 are summed back into meta currency. For example, level 2 with costs [10, 20, 40] returns
    /// 10 + 20 = 30. Slots at level 0 are skipped.
    /// </summary>
    public void RefundAll()
    {
        UIShopUpgradeSlot[] upgrades = _activeShopUpgrades.ToArray();

        for (int i = 0; i < upgrades.Length; i++)
        {
            if (upgrades[i].CurrentLevel > 0)
            {
                for(int z = 0; z < upgrades[i].CurrentLevel;  z++)
                {
                    // refund
                    SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency += upgrades[i].CostPerLevel[z];
                }

                // The level is reset only after the loop, because the loop bound reads it.
                upgrades[i].CurrentLevel = 0;
                upgrades[i].UpdateDotUpgrades();
            }
        }

        // Currency has grown, so slots that were unpickable may now be affordable.
        ToggleUpgradesBasedOnAvailability();
    }

    /// <summary>
    /// Fills the side panel for one slot: title, next-level cost, a one-step bonus inserted into
    /// the description, the level dots and the large icon.
    /// </summary>
    public void UpdateDescriptionUI(UIShopUpgradeSlot upgradeSlot)
    {
        _title.UpdateTextAndApply(upgradeSlot.Title);

        TextData textData = upgradeSlot.Description;

        // At max level there is no next cost, so the label is cleared and its parent hidden.
        // Otherwise the label shows CostPerLevel[CurrentLevel].
        if (upgradeSlot.MaxLevel == upgradeSlot.CurrentLevel)
        {
            _coinCostUI.text = string.Empty;
            _coinCostUI.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _coinCostUI.text = upgradeSlot.CostPerLevel[upgradeSlot.CurrentLevel].ToString();
            _coinCostUI.transform.parent.gameObject.SetActive(true);
        }

        // update dynamic info on the result of this upgrade
        object valueParsed = 0;
        // Each case reads the first two entries of the upgrade's spec values and shows the change
        // between them as one step's bonus. Trophy, and any type not listed, keeps the boxed 0,
        // which is shown as "0".
        switch (upgradeSlot.UpgradeId)
        {
            case ShopUpgradeType.LuckUp:
            case ShopUpgradeType.PlayerMaxHealthModifier:
            case ShopUpgradeType.PlayerHealthRegenFlat:
                // Flat difference with a plus sign, e.g. values 100 and 110 give "+10".
                float value1 = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[0];
                float value2 = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[1];
                valueParsed = "+" + (value2 - value1).ToString();
                break;

            case ShopUpgradeType.PlayerSpeedModifier:
            case ShopUpgradeType.DamageModifier:
            case ShopUpgradeType.EnemiesCursedSpeedModifier:
            case ShopUpgradeType.BoostSpeedOnDamage:
                // Relative change in whole percent: pre 1.0 and post 1.1 give 10, shown as "+10%".
                // A drop to 0.9 gives "-10%" because the minus sign comes from the number itself,
                // and no change gives "0%".
                float preValue = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[0];
                float postValue = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[1];

                // get the diff. then convert to integer
                int percentageDiff = Mathf.RoundToInt((((postValue - preValue) / preValue) * 100));

                // sign, for positive
                if (percentageDiff > 0)
                {
                    valueParsed = "+" + percentageDiff.ToString() + "%";
                }
                else
                {
                    valueParsed = percentageDiff.ToString() + "%";
                }
                break;

            case ShopUpgradeType.LootMagnetExtraRange:
            case ShopUpgradeType.ExtraCredits:
                float flatPreValue = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[0];
                // The values here are fractions, so their absolute difference is scaled by 100: 0
                // and 0.15 give "+15%". The plus sign is added whatever the result.
                int flatPercentage = Mathf.RoundToInt((SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[1] - flatPreValue) * 100);
                valueParsed = "+" + flatPercentage.ToString() + "%";
                break;

            case ShopUpgradeType.EvoThreshold:
                float valueEvoThreshold1 = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[0];
                // Absolute difference kept as a float, with no sign or unit.
                valueParsed = Mathf.Abs(SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(upgradeSlot.UpgradeId).Values[1] - valueEvoThreshold1);
                break;

            case ShopUpgradeType.Trophy:
                break;
        }

        // The bonus string, wrapped in a rich-text color tag, becomes the description's only
        // dynamic argument.
        textData.DynamicInfo = new object[] { "<color=#F2B13E>" + valueParsed.ToString() + "</color>" };

        _description.UpdateTextAndApply(textData);

        // disable all
        for (int i = 0; i < ActiveItemUpgradeLayoutRoot.transform.childCount; i++)
        {
            ActiveItemUpgradeLayoutRoot.transform.GetChild(i).gameObject.SetActive(false);
        }

        // enable one per max level, all deselected
        for (int i = 0; i < upgradeSlot.MaxLevel; i++)
        {
            // Shows one dot per level up to MaxLevel, each with its second child switched off. The
            // root needs at least MaxLevel children, and each of those needs at least two
            // children.
            ActiveItemUpgradeLayoutRoot.transform.GetChild(i).gameObject.SetActive(true);
            // deselect
            ActiveItemUpgradeLayoutRoot.transform.GetChild(i).transform.GetChild(1).gameObject.SetActive(false);
        }

        for (int i = 0; i < upgradeSlot.CurrentLevel; i++)
        {
            // Then switches that child back on for the first CurrentLevel dots: MaxLevel 5 and
            // CurrentLevel 2 show five dots, two of them marked.
            ActiveItemUpgradeLayoutRoot.transform.GetChild(i).transform.GetChild(1).gameObject.SetActive(true);
        }

        _bigIcon.sprite = upgradeSlot.IconRef.sprite;
    }

    /// <summary>
    /// Clears the highlight on every active slot before setting it on one, so exactly one slot is
    /// selected. The index must lie within 0..Count - 1.
    /// </summary>
    private UIShopUpgradeSlot MoveSelectedUI(int selectedIndex)
    {
        for (int i = 0; i < _activeShopUpgrades.Count; i++)
        {
            _activeShopUpgrades[i].SetToUnselected();
        }

        _activeShopUpgrades[selectedIndex].SetToSelected();
        return _activeShopUpgrades[selectedIndex];
    }
}
