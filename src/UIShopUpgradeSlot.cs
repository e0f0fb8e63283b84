/*
 * Shows one shop upgrade whose level lives in the active player profile, draws that level as a row
 * of dots and switches between selected and unselected visuals. OnEnable makes sure a profile
 * record exists and loads the costs from the shop data. OnPick, when the slot is pickable, spends
 * currency, raises the level and asks ShopMenu to refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopUpgradeSlot : MonoBehaviour
{
    [HideInInspector] public bool CanBePicked;

    public Image IconRef;
    public ShipUpgrades UpgradeRef;
    public TextData Title;
    public TextData Description;

    /// <summary>
    /// OnEnable replaces these values from the shop data, and the array length also gives MaxLevel.
    /// </summary>
    [Space(10)] public int[] CostPerLevel;
    public int MaxLevel => CostPerLevel.Length;
    /// <summary>
    /// Every access goes straight to the profile record for UpgradeId, so that record must exist
    /// first.
    /// </summary>
    public int CurrentLevel { get => SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(UpgradeId).CurrentLevel; set => SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(UpgradeId).CurrentLevel = value; }
    public Transform UpgradeDotsLayout;
    public ShopUpgradeType UpgradeId;

    [Header("Cached Refs")] public GameObject[] SelectedObjects;
    public GameObject[] UnselectedObjects;

    // ===========================================

    public void SetToSelected()
    {
        for (int i = 0; i < SelectedObjects.Length; i++)
        {
            SelectedObjects[i].SetActive(true);
        }

        for (int i = 0; i < UnselectedObjects.Length; i++)
        {
            UnselectedObjects[i].SetActive(false);
        }

        UpdateDotUpgrades();
    }

    public void SetToUnselected()
    {
        for (int i = 0; i < SelectedObjects.Length; i++)
        {
            SelectedObjects[i].SetActive(false);
        }

        for (int i = 0; i < UnselectedObjects.Length; i++)
        {
            UnselectedObjects[i].SetActive(true);
        }

        UpdateDotUpgrades();
    }

    void OnEnable()
    {
        // The record is created before UpdateDotUpgrades below reads CurrentLevel, and a new
        // record starts at level 0.
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(UpgradeId) == null)
        {
            PlayerProfile.ShopUpgradeData data = new PlayerProfile.ShopUpgradeData();
            data.CurrentLevel = 0;
            data.MaxLevel = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(UpgradeId).CostPerUpgradeLevel.Length;
            data.ID = UpgradeId;
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.ShopUpgrades.Add(data);
        }

        CostPerLevel = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(UpgradeId).CostPerUpgradeLevel;

        UpdateDotUpgrades();
    }

    public bool OnPick()
    {
        // CanBePicked is the only guard here; neither the currency balance nor MaxLevel is
        // checked.
        if (!CanBePicked)
        {
            return false;
        }

        // The cost is indexed by the level before the increment. For example, at level 0 with
        // costs {100, 250}, 100 is spent and the level becomes 1.
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency -= CostPerLevel[CurrentLevel];

        CurrentLevel++;
        SingletonMonoBehaviour<ShopMenu>.Instance.UpdateDescriptionUI(this);

        SingletonMonoBehaviour<ShopMenu>.Instance.ToggleUpgradesBasedOnAvailability();
        Debug.Log("The current Level of " + UpgradeId + " is " + CurrentLevel);

        UpdateDotUpgrades();
        return true;
    }

    public void UpdateDotUpgrades()
    {
        for (int i = 0; i < UpgradeDotsLayout.childCount; i++)
        {
            UpgradeDotsLayout.GetChild(i).gameObject.SetActive(false);
        }

        // Each of the first MaxLevel dots needs at least three children, of which index 1 and 2
        // are level marks.
        for (int i = 0; i < MaxLevel; i++)
        {
            UpgradeDotsLayout.GetChild(i).gameObject.SetActive(true);

            // Unfilled one
            UpgradeDotsLayout.GetChild(i).GetChild(1).gameObject.SetActive(false);
            UpgradeDotsLayout.GetChild(i).GetChild(2).gameObject.SetActive(false);
        }

        // For example, with MaxLevel 3 and CurrentLevel 1, three dots show and only dot 0 is
        // marked. Child 2 is also turned on while UnselectedObjects[0] is inactive.
        for (int i = 0; i < CurrentLevel; i++)
        {
            // Filled one    
            UpgradeDotsLayout.GetChild(i).GetChild(1).gameObject.SetActive(true);

            if (UnselectedObjects[0].activeSelf)
            {
                UpgradeDotsLayout.GetChild(i).GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                UpgradeDotsLayout.GetChild(i).GetChild(2).gameObject.SetActive(true);
            }
        }
    }

    public void ChangeTo_Pickable()
    {
        CanBePicked = true;
    }

    public void ChangeTo_Unpickable()
    {
        CanBePicked = false;
    }

    public void ChangeTo_MaxLevel()
    {
        CanBePicked = false;
    }
}
