/*
 * In-game HUD singleton showing experience, level, credits, a countdown and health pips. Start
 * caches the player's health and upgrade components and the localized words, and the words and
 * fonts are re-fetched whenever the localization changes; OnDestroy removes that handler. Update
 * recomputes the XP fill, the labels and the remaining time each frame until the player's health
 * reaches zero. FadingOutHUD is a coroutine that animates the starfield and then fades every image
 * and text under GeneralUI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UIGeneralHUD : SingletonMonoBehaviour<UIGeneralHUD>
{
    public RectTransform ExperienceBarVisual;
    public RectTransform ExperienceBarRoot;
    [Header("General UI")]
    public float DeltaExperienceBarSpeed = 8.0f;
    public GameObject GeneralUI;
    public GameObject TextTime;
    public GameObject HealtBarPointsRoot;
    public RectTransform RandomizerPopUpRootRef;

    [SerializeField]
    private TMP_Text _credits;
    [SerializeField]
    private TMP_Text _level;
    private string _wordCredits = "";
    private string _wordLevel = "";

    private PlayerHealth _playerHealthRef;
    private PlayerUpgradesHandler _upgradeHandler;

    private float _remainingTime;
    private float _timeAlive;
    private Image _xpBar;

    public float GetRemainingTime()
    {
        return _remainingTime;
    }

    public float GetTimeAlive()
    {        
        return _timeAlive;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Start needs PlayerShip to exist already and to carry PlayerHealth and
        // PlayerUpgradesHandler, because Update uses both every frame.
        _playerHealthRef = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>();
        _upgradeHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        _xpBar = ExperienceBarRoot.GetComponent<Image>();

        //Register delegates
        UpdateWords();
        Assets.SimpleLocalization.Scripts.LocalizationManager.LocalizationChanged += UpdateWords;
    }

    public IEnumerator FadingOutHUD()
    {
        SingletonMonoBehaviour<GridSurvivors_Starfield>.Instance.gameObject.transform.DOScale(1.2f, 3.5f).SetEase(Ease.InOutSine);
        SingletonMonoBehaviour<GridSurvivors_Starfield>.Instance.gameObject.transform.DORotate(Vector3.up * 1, 3.5f, RotateMode.Fast).SetEase(Ease.OutSine);
        yield return new WaitForSeconds(1.0f);
        Helpers.FadeUIImages(GeneralUI.GetComponentsInChildren<Image>(), 0.0f, 1.0f, 1.0f);
        Helpers.FadeUITexts(GeneralUI.GetComponentsInChildren<TMP_Text>(), 0.0f, 1.0f, 1.0f);
    }

    //Events used when localization changes
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing from the static event stops it from calling UpdateWords on a destroyed
        // HUD.
        Assets.SimpleLocalization.Scripts.LocalizationManager.LocalizationChanged -= UpdateWords;
    }

    void UpdateWords()
    {
        _wordCredits = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Credits.TextKey);
        _wordLevel = Assets.SimpleLocalization.Scripts.LocalizationManager.Localize(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Level.TextKey);

        _level.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Secondary);
        _credits.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Secondary);
    }
    void Update()
    {
        // Once health reaches zero the HUD stops updating, freezing the bar, labels and timer as
        // they were.
        if(_playerHealthRef.CurrentHealth <= 0) return;

        // Example: CurrentXP 30 with a next-level threshold of 120 gives 0.25. The clamp stops
        // overflow above 1 from overfilling the bar, and the lerp at rate 6 makes the bar slide to
        // its target rather than jump.
        float target_xp = (float)_upgradeHandler.CurrentXP / (float)_upgradeHandler.GetNextLevelExperienceThreshold();
        target_xp = Mathf.Clamp(target_xp, 0, 1.0f);

        _xpBar.fillAmount = Mathf.Lerp(_xpBar.fillAmount, target_xp, Time.deltaTime * 6);
        _level.text = _wordLevel + " " + _upgradeHandler.CurrentLevel;
        _credits.text = _wordCredits + " " + SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected;

        // Total run length is the wave count times the interval, e.g. 10 waves at 60 s give 600 s.
        // The interval is truncated to an int first, so 59.9 counts as 59.
        int totalTime = SingletonMonoBehaviour<WaveSpawner>.Instance.Waves.Length * (int)SingletonMonoBehaviour<WaveSpawner>.Instance.TimeIntervalBetweenWaves;
                              
        _remainingTime = totalTime - (Time.time - SingletonMonoBehaviour<GameSpeed>.Instance.GameTimeStarted);
        if (_remainingTime < 0) _remainingTime = 0;

        string minutes = Mathf.Floor(_remainingTime / 60).ToString("00");
        string seconds = Mathf.Floor(_remainingTime % 60).ToString("00");

        // Time alive is derived from the clamped remaining time, so it stops at totalTime once the
        // countdown reaches zero.
        _timeAlive = totalTime - _remainingTime;
        TextTime.GetComponent<TextMeshProUGUI>().text = string.Format("{0}:{1}", minutes, seconds);
        // Under ten seconds, the mm:ss text is replaced with seconds to one decimal place, e.g.
        // 7.4.
        if (_remainingTime < 10.0f)
        {
            TextTime.GetComponent<TextMeshProUGUI>().text = _remainingTime.ToString("F1");
        }
    }

    /// <summary>
    /// Hides every health pip, then shows the first currentHealth children; currentHealth must not
    /// exceed the child count.
    /// </summary>
    public void UpdateHealthUI(int currentHealth, int maxHealth)
    {
        for (int i = 0; i < HealtBarPointsRoot.transform.childCount; i++)
        {
            HealtBarPointsRoot.transform.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < currentHealth; i++)
        {
            HealtBarPointsRoot.transform.GetChild(i).gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// True when the visual bar's width is at least 99% of the root's width, e.g. 594 of 600.
    /// </summary>
    public bool IsExperienceAlmostFull()
    {
        return ExperienceBarVisual.sizeDelta.x / ExperienceBarRoot.rect.width >= 0.99f;
    }
}
