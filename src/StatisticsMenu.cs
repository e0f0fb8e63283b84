/*
 * Shows a read-only statistics panel for the active player profile. Show resets the selection,
 * fades the panel in and writes every stat into its slot once; the values are not refreshed while
 * the panel stays open. OnButtonDown only moves SelectedIndex up or down or closes the panel.
 * Update draws the highlight from that index each frame by toggling each slot's selected and
 * unselected objects. The favourite and least favourite weapons get their names from the upgrade
 * prefabs in _allUpgradePrefabs, matched by enum member name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using static UIScreenFader;

public class StatisticsMenu : SingletonMonoBehaviour<StatisticsMenu>
{
    [SerializeField] private GameObject Root;
    [SerializeField] private TMP_Text ConsoleButtons;
    [SerializeField] Transform _panel;
    private List<StoredUIObject> CachedStoredObjects = new List<StoredUIObject>();
    /// <summary>
    /// Searched by FindUpgradeRef to turn a weapon into a display title. A weapon with no matching
    /// prefab shows the localized none text.
    /// </summary>
    public ShipUpgrades[] _allUpgradePrefabs;
    /// <summary>
    /// Index into the direct children of _panel. OnButtonDown keeps it within 0..childCount - 1,
    /// and Show resets it to 0.
    /// </summary>
    private int SelectedIndex;

    public bool IsVisible()
    {
        return Root.gameObject.activeSelf;
    }
    protected override void Awake()
    {
        base.Awake();

        // Snapshot of the panel's objects, passed back to PrepareToFadeIn on every Show.
        Root.GetComponent<UIScreenFader>().GetStateOfObjectsNow(Root, CachedStoredObjects);
    }

    /// <summary>
    /// The highlight is redrawn every frame rather than on input, so any change to SelectedIndex
    /// shows on the next frame. Every direct child of _panel needs a UIMenuStatisticsSlot.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < _panel.transform.childCount; i++)
        {
            UIMenuStatisticsSlot slot = _panel.transform.GetChild(i).GetComponent<UIMenuStatisticsSlot>();
            if (i == SelectedIndex)
            {
                slot.Selected.SetActive(true);
                slot.Unselected.SetActive(false);
            }
            else
            {
                slot.Selected.SetActive(false);
                slot.Unselected.SetActive(true);
            }
        }
    }

    public void Show()
    {
        SelectedIndex = 0;
        Root.SetActive(true);

        Root.GetComponent<UIScreenFader>().PrepareToFadeIn(Root, CachedStoredObjects);
        Root.GetComponent<UIScreenFader>().FadeIn(true);

        KawaseBlur.KawaseBlurEffect.SetActiveStatus(true);

        SetConsoleButtons();
        // Stats are read only here, so profile changes made while the panel is open appear at the
        // next Show.
        UpdateStats();
    }

    public void Hide()
    {
        KawaseBlur.KawaseBlurEffect.SetActiveStatus(false);
        Root.GetComponent<UIScreenFader>().FadeOut(true);
    }

    /// <summary>
    /// Linear search that returns the first prefab with the given ID, or null when none matches.
    /// </summary>
    private ShipUpgrades FindUpgradeRef(IdUpgrade upgId)
    {
        for (int i = 0; i < _allUpgradePrefabs.Length; i++)
        {
            if (_allUpgradePrefabs[i].ID == upgId)
            {
                return _allUpgradePrefabs[i];
            }
        }

        return null;
    }

    private void UpdateStats()
    {
        // GetComponentsInChildren also finds nested slots and any on the panel itself, and by
        // default it skips inactive objects. This array therefore need not line up with the child
        // indices used for selection.
        UIMenuStatisticsSlot[] allStatisticsSlots = _panel.GetComponentsInChildren<UIMenuStatisticsSlot>();

        for (int i = 0; i < allStatisticsSlots.Length; i++)
        {
            switch (allStatisticsSlots[i].Id)
            {
                case MenuStatsId.none:
                    break;
                case MenuStatsId.FavouriteWeapon:
                    // WeaponId and IdUpgrade are separate enums, linked here only by matching
                    // member names.
                    WeaponId favStatsId = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetFavouriteWeapon();

                    // find IdUpgrade with name equal to weaponId
                    IdUpgrade upgStatsId = Helpers.StringToEnum<IdUpgrade>(favStatsId.ToString());
                    // Falls back to the none text when no prefab carries this ID.
                    TextData finalNameValue = SingletonMonoBehaviour<LocalizationController>.Instance.GLW_None;

                    // find weapon from its prefab
                    if (FindUpgradeRef(upgStatsId) != null)
                    {
                        finalNameValue = FindUpgradeRef(upgStatsId).Title;
                    }

                    // Only the text key is kept; the name is rebuilt with the secondary font.
                    TextData favouriteName = new TextData(finalNameValue.TextKey, FontType.Secondary);
                    allStatisticsSlots[i].ValueTextRef.UpdateTextAndApply(favouriteName);
                    break;

                case MenuStatsId.LeastFavouriteWeapon:
                    // Same lookup and fallback as the favourite weapon case.
                    WeaponId leastFavStatsId = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetLeastFavouriteWeapon();

                    // find IdUpgrade with name equal to weaponId
                    IdUpgrade upgLeastStatsId = Helpers.StringToEnum<IdUpgrade>(leastFavStatsId.ToString());
                    TextData finalNameValueLeast = SingletonMonoBehaviour<LocalizationController>.Instance.GLW_None;

                    // find weapon from its prefab
                    if (FindUpgradeRef(upgLeastStatsId) != null)
                    {
                        finalNameValueLeast = FindUpgradeRef(upgLeastStatsId).Title;
                    }

                    TextData leastFavouriteName = new TextData(finalNameValueLeast.TextKey, FontType.Secondary);
                    allStatisticsSlots[i].ValueTextRef.UpdateTextAndApply(leastFavouriteName);
                    break;

                case MenuStatsId.TotalTimeSurvived:
                    float timeSurvived = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalTimeSurvived;

                    // Splits seconds into hh:mm:ss. For example, 3725.4 gives hours 1 and a
                    // remainder of 125.4, which gives minutes 2 and seconds 5, shown as
                    // "01:02:05". Each part is floored and padded to two digits, and hours above
                    // 99 print more digits.
                    string hours = Mathf.Floor((Mathf.Floor(timeSurvived / 3600))).ToString("00");
                    float delta = timeSurvived % 3600;
                    string minutes = Mathf.Floor((delta / 60)).ToString("00");
                    string seconds = Mathf.Floor((delta % 60)).ToString("00");

                    // The formatted value becomes the slot's dynamic argument, and Localize
                    // redraws the slot's text with it.
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { (hours + ":" + minutes + ":" + seconds) };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.TotalEnemiesKilled:
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalEnemiesKilled };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.WinRate:
                    // The win rate is treated as a fraction, scaled by 100 and rounded, so 0.456
                    // shows as "46%".
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { (Mathf.RoundToInt(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CalculateWinRate() * 100).ToString() + "%") };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.CompletedRuns:
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CompletedRuns };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.Wins:
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Wins };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.TotalCredits:
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalCreditsCollected };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.DistanceTraveled:
                    // Distance is rounded to a whole number before display.
                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { Mathf.RoundToInt(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalPlayerDistanceTraveled) };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.TimeSpentOnUpg:
                    float timeOnUpgrades = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalTimeSpentOnUpgradeScreen;

                    // Uses mm:ss with no hour part, so minutes can exceed 59: 3725 seconds shows
                    // as "62:05".
                    string minutOnUpgrade = Mathf.Floor((timeOnUpgrades / 60)).ToString("00");
                    string secondsOnUpgrade = Mathf.Floor((timeOnUpgrades % 60)).ToString("00");

                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { (minutOnUpgrade + ":" + secondsOnUpgrade) };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;

                case MenuStatsId.AvgTimeSurvived:
                    float avgTimeSurvived = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CalculateAverageTimeSurvived();

                    // Same mm:ss format as the upgrade-screen time, applied to the profile's
                    // average run time.
                    string minsAvgTimeSurvived = Mathf.Floor((avgTimeSurvived / 60)).ToString("00");
                    string secondsAvgTimeSurvived = Mathf.Floor((avgTimeSurvived % 60)).ToString("00");

                    allStatisticsSlots[i].ValueTextRef.Specs.DynamicInfo = new object[] { (minsAvgTimeSurvived + ":" + secondsAvgTimeSurvived) };
                    allStatisticsSlots[i].ValueTextRef.Localize();
                    break;
            }
        }
    }

    private void SetConsoleButtons()
    {
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);

        ConsoleButtons.text = GameBoot.HelperBuildButtonUI(
        new GamepadButtonId[] { GamepadButtonId.B_or_CIRCLE },
            new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Back.TextKey });
    }

    /// <summary>
    /// A move past either end returns early, so no sound plays and the clamped index stays where it
    /// was; there is no wrap-around. Hotkeys other than up, down and back are ignored.
    /// </summary>
    public void OnButtonDown(HotkeyId id)
    {
        switch (id)
        {
            case HotkeyId.MoveUp:
                SelectedIndex -= 1;
                if (SelectedIndex < 0)
                {
                    SelectedIndex = 0;
                    return;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                }
                break;

            case HotkeyId.MoveDown:
                SelectedIndex += 1;
                // The bound is the number of direct children of _panel, the same count that Update
                // highlights.
                if (SelectedIndex >= _panel.transform.childCount)
                {
                    SelectedIndex = _panel.transform.childCount - 1;
                    return;
                }
                else
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                }
                break;

            case HotkeyId.SecondaryActionButton:

                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);
                Hide();
                break;
        }
    }
}
