/*
 * Levels up the player with a random upgrade on demand and announces each one in a HUD popup that
 * rises, holds and fades. UpgradePlayerInstantly applies the upgrade at once and queues it for
 * display. Update starts ShowingPopUp only when the queue is non-empty and no popup is running, so
 * upgrades that arrive quickly are shown one after another instead of overlapping. Start must run
 * before either method, because it caches the upgrades handler and the popup's parts and
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class Randomizer : PlayerSubShip
{
    PlayerUpgradesHandler _upgradesHandler;
    Queue<ShipUpgrades> _upgradesToShowOnPopup = new Queue<ShipUpgrades>();
    /// <summary>
    /// These waits are cached and reused for every popup: the hold after rising, and a fade time
    /// equal to POPUP_DISAPPEARING_DURATION.
    /// </summary>
    YieldInstruction _showingDuration = new WaitForSeconds(0.65f);
    YieldInstruction _disappearingDuration = new WaitForSeconds(0.4f);
    
    Image _popupIcon;
    LocalizeTextTMP _popupName;
    LocalizeTextTMP _popupLevel;
    Vector2 _popupTargetPos;
    Vector2 _popupOriginalPos;
    RectTransform _popupRef;
    /// <summary>
    /// True for the whole of ShowingPopUp; Update starts a new popup only while it is false.
    /// </summary>
    bool _isShowingPopup;

    const float POPUP_UI_UPWARDS_MOVEMENT = 300;
    const float POPUP_APPEARING_DURATION = 1.2f;
    const float POPUP_DISAPPEARING_DURATION = 0.4f;
    
    
    void Start()
    {
        _upgradesHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        _popupRef = SingletonMonoBehaviour<UIGeneralHUD>.Instance.RandomizerPopUpRootRef;
        // The popup layout is fixed: the icon is child 1 of child 0, the name is child 1 and the
        // level is child 2.
        _popupIcon = _popupRef.transform.GetChild(0).GetChild(1).GetComponent<Image>();
        _popupName = _popupRef.transform.GetChild(1).GetComponent<LocalizeTextTMP>();
        _popupLevel = _popupRef.transform.GetChild(2).GetComponent<LocalizeTextTMP>();
        _popupOriginalPos = _popupRef.anchoredPosition;
        // The rise target is 300 units above the resting position, and ResetPopup restores that
        // resting position.
        _popupTargetPos = _popupOriginalPos + Vector2.up * POPUP_UI_UPWARDS_MOVEMENT;
    }

    public void UpgradePlayerInstantly()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.LevelUp);
        // An empty list means no upgrade can be added or levelled, so nothing is queued.
        List<ShipUpgrades> upgsList = SingletonMonoBehaviour<UI_Manager>.Instance.CreateRandomList_6SlotVersion();
        if (upgsList.Count == 0)
        {
            Debug.Log("No more upgrades left");
            return;
        }
        
        int random = UnityEngine.Random.Range(0, upgsList.Count);
        ShipUpgrades selectedUpg = upgsList[random];
        // An upgrade that is not yet created is added; one that already exists goes up exactly one
        // level.
        if (!selectedUpg.IsCreated)
        {
            _upgradesHandler.AddNewUpgrade(selectedUpg);
        }
        else
        {
            _upgradesHandler.LevelUpExistingUpgrade(selectedUpg, selectedUpg.UpgradeLevel + 1);
        }
        Debug.Log("Randomizer UPG: " + selectedUpg);
        
        _upgradesToShowOnPopup.Enqueue(selectedUpg);
    }

    void Update()
    {
        if (_upgradesToShowOnPopup.Count > 0 && !_isShowingPopup)
            StartCoroutine(ShowingPopUp());
    }

    IEnumerator ShowingPopUp()
    {
        _isShowingPopup = true;
        InitializePopup(_upgradesToShowOnPopup.Dequeue());
        
        // Each popup runs a 1.2 s rise, a 0.65 s hold and then a 0.4 s fade before reset, about
        // 2.25 s in all.
        var appearingAnim = _popupRef.DOAnchorPos(_popupTargetPos, POPUP_APPEARING_DURATION).SetEase(Ease.OutQuint);
        yield return appearingAnim.WaitForCompletion();

        yield return _showingDuration;
        
        Helpers.FadeUIImages(_popupRef.GetComponentsInChildren<Image>(), 0, POPUP_DISAPPEARING_DURATION, 1f);
        Helpers.FadeUITexts(_popupRef.GetComponentsInChildren<TMP_Text>(), 0, POPUP_DISAPPEARING_DURATION, 1f);
        yield return _disappearingDuration;

        ResetPopup();
        _isShowingPopup = false;
    }

    void InitializePopup(ShipUpgrades upg)
    {
        _popupRef.gameObject.SetActive(true);
        _popupIcon.sprite = upg.Icon;
        _popupName.UpdateTextAndApply(new TextData(upg.Title.TextKey, FontType.Secondary));
        _popupLevel.UpdateTextAndApply(new TextData(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Level.TextKey, FontType.Secondary));
        // The level is padded to two digits, so level 3 shows as 03.
        _popupLevel.AppendAdditionalText(" " + upg.UpgradeLevel.ToString("00"));
    }
    
    /// <summary>
    /// Undoes the fade and the movement, so the next popup starts fully opaque and at its resting
    /// position.
    /// </summary>
    void ResetPopup()
    {
        _popupRef.gameObject.SetActive(false);
        _popupRef.anchoredPosition = _popupOriginalPos;
        _popupName.Clear();
        _popupLevel.Clear();
        // The root was just deactivated, so the lookup includes inactive objects.
        foreach (Image img in _popupRef.GetComponentsInChildren<Image>(true))
        {
            img.color = Color.white;
        }
        _popupName.GetComponent<TMP_Text>().alpha = 1;
        _popupLevel.GetComponent<TMP_Text>().alpha = 1;
    }
}
