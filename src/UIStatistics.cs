/*
 * Builds and animates the end-of-run statistics screen, plus a separate per-weapon balancing
 * table. ShowStatistics picks which screen to show. The graph path activates and fades in the
 * screen, fills the weapon slots and summary texts from the active profile's session data, then
 * starts FadeStuff. FadeStuff hides those elements and reveals them one by one with scale tweens
 * and digit-rolling counters. While either screen is visible, Update and OnButtonDown return to
 * the menu when the main action is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using System.Collections;
using Assets.SimpleLocalization.Scripts;
using static GameSettings.HotkeyData;
using Unity.Mathematics;
using Cinemachine;
using static KawaseBlur;

public class UIStatistics : SingletonMonoBehaviour<UIStatistics>
{
    [Header("Statistics")]
    [SerializeField] private GameObject _graphAndStatsScreen;

    [SerializeField] private RectTransform _deathTimeStamp;
    [SerializeField] private Image _timelineFiller;
    [SerializeField] private RectTransform _startTimelinePosReference;
    [SerializeField] private Transform _weaponTimeStamps;
    [SerializeField] private Transform _weaponStats;

    [SerializeField] private TMP_Text _credits;
    [SerializeField] private TMP_Text _kills;
    [SerializeField] private TMP_Text _level;
    [SerializeField] private TMP_Text _timeSurvived;
    [SerializeField] private GameObject _newRecord;

    [Header("Gameplay Statistics (Editor only)")]
    [SerializeField] private GameObject _weaponStatisticsScreen;
    [SerializeField] private GameObject _weaponStatsLayout;
    [SerializeField] private GameObject _weaponsStatsSlotPrefab;
    [SerializeField] private TMP_Text _timeOfDeath;

    private PlayerUpgradesHandler _upgradesHandler;
    private List<UIScreenFader.StoredUIObject> CachedStoredObjects = new List<UIScreenFader.StoredUIObject>();

    public TextMeshProUGUI ConsoleButtons;

    private void Start()
    {
        _upgradesHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();

        // Records the screen's object states once, at start; ShowGraphAndStats hands the same list
        // to PrepareToFadeIn each time the screen is shown.
        _graphAndStatsScreen.GetComponent<UIScreenFader>().GetStateOfObjectsNow(_graphAndStatsScreen, CachedStoredObjects);
        _newRecord.SetActive(false);
    }

    public bool IsVisible()
    {
        // Counts as visible while either the balancing screen or the graph screen is active.
        if (_weaponStatisticsScreen.activeSelf) return true;
        if (_graphAndStatsScreen.activeSelf) return true;

        return false;
    }

    public void ShowStatistics(bool showGraphAndStats = true)
    {
        if (showGraphAndStats)
        {
            ShowGraphAndStats();
        }
        else
        {
            // The balancing path turns the graph screen off, so only one of the two screens is
            // shown.
            _graphAndStatsScreen.SetActive(false);
            ShowWeaponStatistics_ForBalancing();
        }
    }

    private void ShowGraphAndStats()
    {
        _graphAndStatsScreen.SetActive(true);
        _graphAndStatsScreen.GetComponent<UIScreenFader>().PrepareToFadeIn(_graphAndStatsScreen, CachedStoredObjects);
        _graphAndStatsScreen.GetComponent<UIScreenFader>().FadeIn(true);

        KawaseBlurEffect.SetActiveStatus(true);

        this.SetConsoleButtons();

        // The texts and slots must be filled before FadeStuff runs, because FadeStuff animates
        // whatever text they already hold.
        SetupStatisticsScreen();

        StartCoroutine(FadeStuff());
    }

    private void SetupStatisticsScreen()
    {
        // This is the session's own dictionary, so removing the bomb entry below also removes it
        // for any later reader of the session stats.
        Dictionary<WeaponId, PlayerProfile.WeaponStats> stats = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon;

        //Remove bomb for now.
        if (stats.ContainsKey(WeaponId.ActivatableBomb))
        {
            stats.Remove(WeaponId.ActivatableBomb);
        }

        // Set Weapon Stats
        InitializeWeaponStats();

        // Slots are filled in the dictionary's enumeration order, one child of _weaponStats per
        // entry, so _weaponStats needs at least as many children as there are entries or GetChild
        // throws.
        int totalDamage = 0;
        int infoSlotIndex = 0;
        foreach (KeyValuePair<WeaponId, PlayerProfile.WeaponStats> statEntry in stats)
        {
            _weaponStats.GetChild(infoSlotIndex).gameObject.SetActive(true);

            PlayerProfile.WeaponStats weaponStat = statEntry.Value;
            totalDamage += weaponStat.Damage;

            // The WeaponId name is parsed as an IdUpgrade, so the two enums must share member
            // names for the upgrade lookup to work.
            IdUpgrade idUpgrade = Helpers.StringToEnum<IdUpgrade>(statEntry.Key.ToString());
            ShipUpgrades upgrade = _upgradesHandler.GetExistingUpgradeRef(idUpgrade);

            Transform weaponSlot = this._weaponStats.transform.GetChild(infoSlotIndex);
            // Child 1 of each slot holds the localized title, child 2 the icon and child 3 the
            // damage text that FadeStuff later counts up.
            weaponSlot.GetChild(1).GetComponent<LocalizeTextTMP>().UpdateTextAndApply(upgrade.Title);
            weaponSlot.GetChild(2).GetComponent<Image>().sprite = upgrade.Icon;
            weaponSlot.GetChild(3).GetComponent<TMP_Text>().text = weaponStat.Damage.ToString();

            infoSlotIndex++;
        }

        // Set Graph and stats
        float floatTimeSurvived = SingletonMonoBehaviour<UIGeneralHUD>.Instance.GetTimeAlive();

        // For 125.7 seconds, minutes is Floor(2.095) = 2 and seconds is Floor(5.7) = 5, which
        // gives "02:05".
        string minutes = Mathf.Floor(floatTimeSurvived / 60).ToString("00");
        string seconds = Mathf.Floor(floatTimeSurvived % 60).ToString("00");

        _credits.text = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected.ToString();
        _kills.text = totalDamage.ToString();
        _level.text = _upgradesHandler.CurrentLevel.ToString();
        _timeSurvived.text = string.Format("{0}:{1}", minutes, seconds);

        if (SingletonMonoBehaviour<SessionManager>.Instance.PlayerHasDoneNewHighScore)
        {
            _newRecord.SetActive(true);
            // Pulses the badge between its current scale and 1.15 every 0.5 s, with no end;
            // OnButtonDown's DOTween.KillAll stops it.
            _newRecord.transform.DOScale(1.15f, 0.5f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetId("NewRecord");
        }

        //Set extra credits rewarded
        int extraCredits = 0;
        Greedy greedyPowerUpRef = SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Greedy>();
        if(greedyPowerUpRef != null)
        {
            extraCredits += greedyPowerUpRef.CalculateExtraCredits();
        }
    }

    private void SetConsoleButtons()
    {
        ConsoleButtons.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Primary);
        // Shows the gamepad A/Cross prompt next to the localized "continue" text, using the
        // current language's primary font.
        ConsoleButtons.text = GameBoot.HelperBuildButtonUI(new GamepadButtonId[] { GamepadButtonId.A_or_CROSS }, new string[] { SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Continue.TextKey });
    }

    private IEnumerator FadeStuff()
    {
        yield return null;

        // Only slots that SetupStatisticsScreen activated are collected; each starts at scale zero
        // so it stays invisible during the fade-in.
        List<Transform> activeWeaponSlots = new List<Transform>();
        for (int i = 0; i < _weaponStats.childCount; i++)
        {
            if (_weaponStats.GetChild(i).gameObject.activeSelf)
            {
                activeWeaponSlots.Add(_weaponStats.GetChild(i));
                _weaponStats.GetChild(i).localScale = new Vector3(0f, 0f, 0f);
            }
        }

        _credits.gameObject.SetActive(false);
        _kills.gameObject.SetActive(false);
        _level.gameObject.SetActive(false);
        _timeSurvived.gameObject.SetActive(false);

        // Waits for the screen fader's fade-in to finish before revealing anything.
        yield return new WaitForSeconds(_graphAndStatsScreen.GetComponent<UIScreenFader>().FadeInLength);

        for (int i = 0; i < activeWeaponSlots.Count; i++)
        {
            activeWeaponSlots[i].gameObject.SetActive(true);
            activeWeaponSlots[i].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

            // Each slot grows from 0.2 to full size over 0.4 s, and the wait below lets that
            // finish before its damage counter starts and the next slot appears.
            activeWeaponSlots[i].DOScale(1f, 0.4f)
                .SetEase(Ease.OutBack);

            yield return new WaitForSeconds(0.4f);

            // NumberCounter Effect for weapon dmg.
            StartCoroutine(NumberCounter(activeWeaponSlots[i].GetChild(3).GetComponent<TMP_Text>(), 1f));
        }

        yield return new WaitForSeconds(0.5f);

        // The four summary texts appear 0.5 s apart: time survived, kills, level, then credits.
        _timeSurvived.gameObject.SetActive(true);
        StartCoroutine(NumberCounter(_timeSurvived, 1f));

        yield return new WaitForSeconds(0.5f);

        _kills.gameObject.SetActive(true);
        StartCoroutine(NumberCounter(_kills, 1f));

        yield return new WaitForSeconds(0.5f);

        _level.gameObject.SetActive(true);
        StartCoroutine(NumberCounter(_level, 1f));

        yield return new WaitForSeconds(0.5f);

        _credits.gameObject.SetActive(true);
        StartCoroutine(NumberCounter(_credits, 1f));

        // Waiting 1.1 s outlasts the 1 s counter on _credits, so the bonus suffix below is
        // appended after the counter has put the final digit back.
        yield return new WaitForSeconds(1.1f);


        PlayerProfile.ShopUpgradeData extraCreditsData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile
           .GetShopUpgradeData(ShopUpgradeType.ExtraCredits);

        if (extraCreditsData != null)
        {
            // The shop spec's Values are indexed by the owned upgrade level; with 200 credits and
            // a value of 0.1, the amount is 20 and the text becomes "200 (+20)".
            float value = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef
                .GetShopItemSpecs(ShopUpgradeType.ExtraCredits).Values[extraCreditsData.CurrentLevel];

            int extraCreditsAmount = UnityEngine.Mathf.RoundToInt(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected * value);

            if (extraCreditsAmount > 0)
                _credits.text += string.Format(" <size=75%>(+{0})</size>", extraCreditsAmount);
        }
    }

    private void AnimatingBaseStats()
    {
        TMP_Text[] titles = new TMP_Text[] { _timeSurvived, _kills, _level, _credits };

        for (int i = 0; i < titles.Length; i++)
        {
            // Each text starts fully transparent and is faded in by Helpers.FadeUITexts while its
            // counter runs.
            titles[i].alpha = 0f;
            titles[i].gameObject.SetActive(true);
            StartCoroutine(NumberCounter(titles[i], 1f));
        }
        Helpers.FadeUITexts(titles, 1f, 1f, 0f);
    }

    private IEnumerator NumberCounter(TMP_Text textRef, float duration)
    {
        // Rolls each character in place: the duration is split evenly across the characters, so
        // "42" over 1 s gets 0.5 s per character. During that time the newest character cycles
        // through 0 to 9 once per frame, then the real character is restored and the next one
        // begins.
        char[] originalNumbers = textRef.text.ToCharArray();
        textRef.text = string.Empty;
        float numberWheelInterval = duration / originalNumbers.Length;
        for (int i = 0; i < originalNumbers.Length; i++)
        {
            textRef.text += originalNumbers[i].ToString();

            float timePassed = 0f;
            int number = 0;
            while (timePassed < numberWheelInterval)
            {
                textRef.text = textRef.text.Substring(0, textRef.text.Length - 1);
                textRef.text += number.ToString();
                yield return null;
                number = (number + 1) % 10;
                timePassed += Time.deltaTime;
            }
            textRef.text = textRef.text.Substring(0, textRef.text.Length - 1);
            textRef.text += originalNumbers[i].ToString();
        }
    }

    private IEnumerator NumberCounterSingle(TMP_Text textRef, float duration)
    {
        // Counts up from zero in steps of finalValue/60, about one step per 1/60 s, so 120 rises
        // by 2 a step. int.Parse throws on non-numeric text, and a value of zero or less is
        // written at once.
        int finalValue = int.Parse(textRef.text);
        float currentTracked = 0f;
        while (currentTracked < finalValue)
        {
            currentTracked = currentTracked + (finalValue / 60f);
            textRef.text = ((int)currentTracked).ToString();
            yield return new WaitForSeconds(0.016666668f);
        }
        textRef.text = finalValue.ToString();
    }

    private void InitializeWeaponStats()
    {
        for (int i = 0; i < _weaponStats.transform.childCount; i++)
        {
            // Each slot title is cleared and kept from localizing on start, and every slot is
            // hidden, so slots beyond this session's weapon count stay hidden.
            _weaponStats.GetChild(i).GetChild(1).GetComponent<LocalizeTextTMP>().Clear();
            _weaponStats.GetChild(i).GetChild(1).GetComponent<LocalizeTextTMP>().LocalizeOnStart = false;
            _weaponStats.GetChild(i).gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Keyboard input is ignored while UI_Manager reports itself visible.
        if (IsVisible() && !SingletonMonoBehaviour<UI_Manager>.Instance.IsVisible())
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
            {
                OnButtonDown(HotkeyId.MainActionButton);
            }
        }
    }

    public void OnButtonDown(HotkeyId id)
    {
        if (id == HotkeyId.MainActionButton)
        {
            // Presses are ignored while the loading screen is visible.
            if (!SingletonMonoBehaviour<LoadingManager>.Instance.IsVisible())
            {
                // Kills every running tween, including the endless "NewRecord" pulse, before the
                // menu scene is loaded.
                DOTween.KillAll();
                SingletonMonoBehaviour<SceneLoader>.Instance.LoadMenuFromGame();
            }
        }
    }

    private float CalculatePositionX(float timeStamp)
    {
        // The timeline is taken to be centred on zero, so its width is twice the start reference's
        // distance from the centre. With the reference at x = -300, the width is 600, and a stamp
        // halfway through the run maps to 600 * 0.5 - 300 = 0.
        float widthOfTimelineMinMax = UnityEngine.Mathf.Abs((_startTimelinePosReference.anchoredPosition.x * 2f));
        return (widthOfTimelineMinMax * CalculatePercentageOfCompletion(timeStamp)) - widthOfTimelineMinMax * 0.5f;
    }

    private float CalculatePercentageOfCompletion(float timeStamp)
    {
        // The full run length is wave count times the wave interval truncated to an integer; 10
        // waves of 30 s give 300 s, so a stamp at 150 returns 0.5.
        return timeStamp / (SingletonMonoBehaviour<WaveSpawner>.Instance.Waves.Length * (int)SingletonMonoBehaviour<WaveSpawner>.Instance.TimeIntervalBetweenWaves);
    }

    private void ShowWeaponStatistics_ForBalancing()
    {
        _weaponStatisticsScreen.SetActive(true);
        // Copies the HUD clock's current text as the time of death.
        _timeOfDeath.text = SingletonMonoBehaviour<UIGeneralHUD>.Instance.TextTime.GetComponent<TMP_Text>().text;
        Dictionary<WeaponId, PlayerProfile.WeaponStats> stats = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon;

        if (stats.ContainsKey(WeaponId.ActivatableBomb))
        {
            // The bomb gets its own row first, with "-" in place of damage per second, and is then
            // removed from the session dictionary so the loop below skips it.
            Transform slot = Instantiate(_weaponsStatsSlotPrefab, _weaponStatsLayout.transform).transform;
            slot.GetChild(0).GetComponent<TMP_Text>().text = "Activatable Bomb";
            slot.GetChild(1).GetComponent<TMP_Text>().text = stats[WeaponId.ActivatableBomb].Level.ToString();
            slot.GetChild(2).GetComponent<TMP_Text>().text = stats[WeaponId.ActivatableBomb].Damage.ToString();
            slot.GetChild(3).GetComponent<TMP_Text>().text = "-";

            stats.Remove(WeaponId.ActivatableBomb);
        }

        foreach (KeyValuePair<WeaponId, PlayerProfile.WeaponStats> statEntry in stats)
        {
            PlayerProfile.WeaponStats weaponStat = statEntry.Value;
            string weaponName = statEntry.Key.ToString();

            float dmgPerSec = weaponStat.Damage / weaponStat.ActiveTime;

            // Each call instantiates a new row per weapon under the layout. The last column is
            // damage divided by active time, shown with up to four decimals and trailing zeros
            // dropped.
            Transform slot = Instantiate(_weaponsStatsSlotPrefab, _weaponStatsLayout.transform).transform;
            slot.GetChild(0).GetComponent<TMP_Text>().text = weaponName;
            slot.GetChild(1).GetComponent<TMP_Text>().text = weaponStat.Level.ToString();
            slot.GetChild(2).GetComponent<TMP_Text>().text = weaponStat.Damage.ToString();
            slot.GetChild(3).GetComponent<TMP_Text>().text = dmgPerSec.ToString("0.####");
        }
    }
}
