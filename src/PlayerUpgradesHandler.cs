/*
 * Keeps the player's upgrades as child objects of this one: active children already in place are
 * collected in Start, and new ones are instantiated under it by AddNewUpgrade. Both paths update
 * the per-type counts and, for weapons, the session's per-weapon stats, which
 * LevelUpExistingUpgrade and the session-end handler later update in place. It also supplies
 * level-up and evolution thresholds, which depend on the sub-ship type and the evolution upgrade
 * level.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerUpgradesHandler : MonoBehaviour
{
    public List<ShipUpgrades> CurrentShipUpgrades = new List<ShipUpgrades>();

    public int CurrentLevel = 1;

    public int MaxNumberOfWeapons = 6;
    public int MaxNumberOfPassives = 1;

    public Dictionary<TypeUpgrade, int> NumberOfUpgradesPerType = new Dictionary<TypeUpgrade, int>();

    [Header("Experience")]
    public int CurrentXP;
    private float[] _evoLevelThresholds;

    /// <summary>
    /// A Wonder sub-ship gets int.MaxValue, a threshold that cannot be reached; others read the
    /// value for their level, with index 0 as the default when the profile has no data.
    /// </summary>
    public int GetCurrentEvoThreshold()
    {
        if (SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Wonder>() != null)
        {
            return int.MaxValue;
        }

        var evoThresholdData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.
            GetShopUpgradeData(ShopUpgradeType.EvoThreshold);

        if (evoThresholdData == null)
        {
            return Mathf.RoundToInt(_evoLevelThresholds[0]);
        }
        else
        {
            return Mathf.RoundToInt(_evoLevelThresholds[evoThresholdData.CurrentLevel]);
        }

    }

    /// <summary>
    /// Without a Greedy sub-ship the threshold grows linearly, so level 3 needs 30 XP.
    /// </summary>
    public int GetNextLevelExperienceThreshold()
    {
        Greedy greedySubShip = SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Greedy>();

        if (greedySubShip != null)
        {
            return greedySubShip.LevelUpThreshold();
        }
        else
        {
            return CurrentLevel * 10;
        }
    }

    private void Start()
    {
        _evoLevelThresholds = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.
            GetShopItemSpecs(ShopUpgradeType.EvoThreshold).Values;

        for (int i = 0; i < transform.childCount; i++)
        {
            ShipUpgrades upg = transform.GetChild(i).GetComponent<ShipUpgrades>();

            if (upg == null || upg.gameObject.activeSelf == false)
            {
                continue;
            }

            CurrentShipUpgrades.Add(upg);
            UpdateUpgradeStatistics(upg);

            // Upgrades already in place may be initialized, so Initialize is called only for those
            // that are not.
            if (!upg.IsCreated)
            {
                upg.Initialize();
            }
        }

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(CalculateActiveTimeForAllUpgrades);
    }

    public void AddNewUpgrade(ShipUpgrades upg)
    {
        var newUpg = Instantiate(upg, Vector3.zero, Quaternion.identity, transform);
        newUpg.transform.localPosition = Vector3.zero;
        newUpg.Initialize();
        CurrentShipUpgrades.Add(newUpg);
        UpdateUpgradeStatistics(newUpg);
    }

    private void UpdateUpgradeStatistics(ShipUpgrades upg)
    {
        if (NumberOfUpgradesPerType.ContainsKey(upg.UpgType))
        {
            NumberOfUpgradesPerType[upg.UpgType]++;
        }
        else
        {
            NumberOfUpgradesPerType.Add(upg.UpgType, 1);
        }

        if (upg.UpgType == TypeUpgrade.Weapon)
        {
            // The upgrade id is turned into a WeaponId by name, so each weapon's IdUpgrade name
            // must also exist in WeaponId.
            var id = Helpers.StringToEnum<WeaponId>(upg.ID.ToString());
            var weaponStats = new PlayerProfile.WeaponStats();
            weaponStats.AcquiredLevelTimeStamps[0] = Time.time;
            weaponStats.Level = upg.UpgradeLevel;
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon.Add(id, weaponStats);
        }
    }

    public void LevelUpExistingUpgrade(ShipUpgrades upg, int newLevel)
    {
        upg.OnUpgradedToLevel(newLevel);

        if (upg.UpgType == TypeUpgrade.Weapon)
        {
            var id = Helpers.StringToEnum<WeaponId>(upg.ID.ToString());
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon[id].Level = newLevel;
            // Level timestamps are stored at level minus one: level 1 uses slot 0, set at
            // acquisition, and level 3 goes to slot 2.
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon[id].AcquiredLevelTimeStamps[newLevel - 1] = Time.time;
        }
    }

    public ShipUpgrades GetExistingUpgradeRef(IdUpgrade id)
    {
        for (int i = 0; i < CurrentShipUpgrades.Count; i++)
        {
            if (CurrentShipUpgrades[i].ID == id)
            {
                return CurrentShipUpgrades[i];
            }
        }

        return null;
    }

    public int GetUpgradeTypeCount(TypeUpgrade upgType)
    {
        if (NumberOfUpgradesPerType.ContainsKey(upgType))
        {
            return NumberOfUpgradesPerType[upgType];
        }
        else
        {
            // Returns -1 rather than 0 for a type never added.
            return -1;
        }
    }

    public void CalculateActiveTimeForAllUpgrades()
    {
        foreach (var upgr in CurrentShipUpgrades)
        {
            if (upgr.UpgType == TypeUpgrade.Weapon)
            {
                var id = Helpers.StringToEnum<WeaponId>(upgr.ID.ToString());
                // Active time is measured from the first acquisition timestamp to the end of the
                // session.
                var startTime = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon[id].AcquiredLevelTimeStamps[0];
                SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon[id].ActiveTime = Time.time - startTime;
            }
        }
    }

    public int CalculateMaxedOutUpgradesPlayerLevel()
    {
        int missingUpgrsToMax = 0;

        for(int i = 0; i < CurrentShipUpgrades.Count; i++)
        {
            // Upgrades that can evolve, and the loot magnet, count all their MaxUpgrades steps,
            // while others count one fewer. One evolving upgrade with 5 and one other with 5 give
            // 5 + 4 = 9. Current levels are not subtracted.
            if(CurrentShipUpgrades[i].CanEvolve || CurrentShipUpgrades[i].ID == IdUpgrade.LootMagnet)
            {
                missingUpgrsToMax += CurrentShipUpgrades[i].MaxUpgrades;
            }
            else
            {
                missingUpgrsToMax += CurrentShipUpgrades[i].MaxUpgrades - 1;
            }
        }

        return missingUpgrsToMax;
    }
}
