using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Meta progression of the player: credits, shop levels, unlocked ships and lifetime statistics,
/// kept per slot in "profile_N.bin" under Application.persistentDataPath through AbstractStorage,
/// the same way GameSettings keeps the options. Lives in the persistent boot scene.
/// </summary>
public class PlayerProfile : SingletonMonoBehaviour<PlayerProfile>
{
    /// <summary>
    /// Per-run data; a new one is made at every session start and it is never saved.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        public Dictionary<WeaponId, WeaponStats> StatsPerWeapon = new Dictionary<WeaponId, WeaponStats>();
        public int CreditsCollected;
    }

    [Serializable]
    public class WeaponStats
    {
        /// <summary>
        /// PlayerUpgradesHandler writes index 0 when the weapon is added and index newLevel - 1 at
        /// every level up, up to ShipUpgrades.MaxUpgrades (the evolution level). MaxUpgrades is set per
        /// prefab and the game's comments use 6, so 16 leaves ample room.
        /// </summary>
        public const int MaxLevelTimeStamps = 16;

        public int Level;
        /// <summary>Kills made with the weapon during the run (one per tagged loot drop).</summary>
        public int Damage;
        public float ActiveTime;
        public float[] AcquiredLevelTimeStamps;

        public WeaponStats()
        {
            AcquiredLevelTimeStamps = new float[MaxLevelTimeStamps];
        }
    }

    [Serializable]
    public class WeaponPicks : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public WeaponId id;

        [AbstractStorageField]
        public int numberOfTimesPicked;

        /// <summary>Used when loading.</summary>
        public WeaponPicks() { }

        public WeaponPicks(WeaponId id, int numberOfTimesPicked)
        {
            this.id = id;
            this.numberOfTimesPicked = numberOfTimesPicked;
        }
    }

    [Serializable]
    public class ShopUpgradeData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public ShopUpgradeType ID;

        [AbstractStorageField]
        public int CurrentLevel;

        [AbstractStorageField]
        public int MaxLevel;
    }

    [Serializable]
    public class SubShipData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public SubShipType ID;

        [AbstractStorageField]
        public bool IsLocked;
    }

    [Serializable]
    public class StatisticsData : IAbstractStorageDataClass
    {
        /// <summary>Runs started (counted at session start, unlike CompletedRuns).</summary>
        [AbstractStorageField]
        public int Runs;
    }

    [Serializable]
    public class ProfileData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int MetaCurrency;

        [AbstractStorageField]
        public int TotalCreditsCollected;

        /// <summary>Seconds.</summary>
        [AbstractStorageField]
        public float LongestTimeAlive;

        /// <summary>Seconds.</summary>
        [AbstractStorageField]
        public float TotalTimeSurvived;

        /// <summary>A float because SessionManager adds a float kill sum to it.</summary>
        [AbstractStorageField]
        public float TotalEnemiesKilled;

        [AbstractStorageField]
        public int CompletedRuns;

        [AbstractStorageField]
        public int Wins;

        [AbstractStorageField]
        public float TotalPlayerDistanceTraveled;

        /// <summary>Seconds.</summary>
        [AbstractStorageField]
        public float TotalTimeSpentOnUpgradeScreen;

        [AbstractStorageField]
        public List<WeaponPicks> WeaponsPicks = new List<WeaponPicks>();

        [AbstractStorageField]
        public List<ShopUpgradeData> ShopUpgrades = new List<ShopUpgradeData>();

        [AbstractStorageField]
        public List<SubShipData> SubShips = new List<SubShipData>();

        [AbstractStorageField]
        public SubShipType CurrentPlayerShipID;

        [AbstractStorageField]
        public StatisticsData Statistics = new StatisticsData();

        /// <summary>Not a storage field: the current run only.</summary>
        [NonSerialized]
        public SessionData Session = new SessionData();

        /// <summary>Null for an upgrade never opened in the shop.</summary>
        public ShopUpgradeData GetShopUpgradeData(ShopUpgradeType id)
        {
            for (int i = 0; i < ShopUpgrades.Count; i++)
            {
                if (ShopUpgrades[i].ID == id)
                {
                    return ShopUpgrades[i];
                }
            }
            return null;
        }

        /// <summary>Null for a ship never shown in the ship menu.</summary>
        public SubShipData GetSubShipData(SubShipType id)
        {
            for (int i = 0; i < SubShips.Count; i++)
            {
                if (SubShips[i].ID == id)
                {
                    return SubShips[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The most picked weapon (the first listed on a tie); WeaponId.None when none was picked yet,
        /// which the statistics menu shows as "none".
        /// </summary>
        public WeaponId GetFavouriteWeapon()
        {
            return FindWeaponPick(1);
        }

        /// <summary>The least picked weapon (the first listed on a tie); WeaponId.None when none was picked yet.</summary>
        public WeaponId GetLeastFavouriteWeapon()
        {
            return FindWeaponPick(-1);
        }

        WeaponId FindWeaponPick(int sign)
        {
            WeaponPicks best = null;
            for (int i = 0; i < WeaponsPicks.Count; i++)
            {
                if (best == null || sign * (WeaponsPicks[i].numberOfTimesPicked - best.numberOfTimesPicked) > 0)
                {
                    best = WeaponsPicks[i];
                }
            }
            return best != null ? best.id : WeaponId.None;
        }

        /// <summary>Wins per completed run, 0 to 1; 0 before the first completed run.</summary>
        public float CalculateWinRate()
        {
            return CompletedRuns > 0 ? (float)Wins / CompletedRuns : 0;
        }

        /// <summary>Seconds per completed run; 0 before the first completed run.</summary>
        public float CalculateAverageTimeSurvived()
        {
            return CompletedRuns > 0 ? TotalTimeSurvived / CompletedRuns : 0;
        }
    }

    //---------

    public ShopData ShopDataRef;

    /// <summary>
    /// Sub-ship prefabs, each carrying a PlayerSubShip whose ID is its SubShipType.
    /// </summary>
    [SerializeField]
    private GameObject[] _subShipPrefabs;

    /// <summary>
    /// Null until LoadAndActivate or NewProfile runs (the menu scene does it in its Awake).
    /// </summary>
    public ProfileData ActiveProfile { get; private set; }

    private int _activeSlot = -1;
    private bool _hasChanges;

    public GameObject GetSubShip(SubShipType id)
    {
        for (int i = 0; i < _subShipPrefabs.Length; i++)
        {
            if (_subShipPrefabs[i] != null && _subShipPrefabs[i].GetComponent<PlayerSubShip>().ID == id)
            {
                return _subShipPrefabs[i];
            }
        }
        Debug.LogError("No sub-ship prefab for " + id);
        return null;
    }

    /// <summary>
    /// Loads the slot's file and makes it the active profile. False when there is no file or it
    /// does not hold a profile; the active profile is then unchanged.
    /// </summary>
    public bool LoadAndActivate(int slot)
    {
        string path = GetSaveFilePath(slot);
        if (!System.IO.File.Exists(path))
        {
            return false;
        }

        ProfileData loaded = AbstractStorage.Load(System.IO.File.ReadAllBytes(path)) as ProfileData;
        if (loaded == null)
        {
            return false;
        }

        Activate(loaded, slot);
        return true;
    }

    /// <summary>
    /// Makes a default profile active in the slot. It is not written until the next save.
    /// </summary>
    public void NewProfile(int slot)
    {
        Activate(new ProfileData(), slot);
    }

    public void SaveImmediately()
    {
        if (ActiveProfile == null)
        {
            return;
        }
        new AbstractStorage(ActiveProfile).Save(GetSaveFilePath(_activeSlot));
        _hasChanges = false;
    }

    /// <summary>
    /// Asks for a save of the active profile; it is written at the end of the frame (LateUpdate),
    /// so several changes in one frame cost one write.
    /// </summary>
    public void MarkAsChanged()
    {
        _hasChanges = true;
    }

    private void LateUpdate()
    {
        if (_hasChanges)
        {
            SaveImmediately();
        }
    }

    public static string GetSaveFilePath(int slot)
    {
        string saveFile = "profile_" + slot + ".bin";
        return System.IO.Path.Combine(Application.persistentDataPath, saveFile);
    }

    private void Activate(ProfileData profile, int slot)
    {
        // Pending changes of the profile being replaced are written first.
        if (_hasChanges)
        {
            SaveImmediately();
        }
        ActiveProfile = profile;
        _activeSlot = slot;
        _hasChanges = false;
    }
}
