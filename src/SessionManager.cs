/*
 * Runs one play session. On Awake it sets DOTween's capacity and hides the blur effect. Start
 * resets the profile's session data, counts the run, points the following camera at the player,
 * hooks handlers onto game events and picks the cursed speed for the purchased shop level. During
 * play, Update tracks horizontal distance, upgrade-screen time and minute-based achievements,
 * while the loot handlers count kills per weapon and coins. At session end the handlers add
 * credits, time, distance and weapon picks to the profile and switch off the player, loot and
 * enemies.
 */
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SessionManager : SingletonMonoBehaviour<SessionManager>
{
    /// <summary>
    /// Set by SaveTimeSurvived when this run's time alive beats the stored record.
    /// </summary>
    public bool PlayerHasDoneNewHighScore;
    
    protected override void Awake()
    {
        base.Awake();
        
        // Reserves room for 750 tweens and 300 sequences in DOTween's pool.
        DOTween.SetTweensCapacity(750, 300);
        KawaseBlur.KawaseBlurEffect.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ECSDestroy.DestroyAllSceneObjects();
        // Recycling runs only if a PoolingManager instance is still present.
        if (SingletonMonoBehaviour<PoolingManager>.Instance != null)
        {
            SingletonMonoBehaviour<PoolingManager>.Instance.RecycleAllNow();
        }
    }

    void Start()
    {
        SceneManager.SetActiveScene(gameObject.scene);
        
        // Replaces the previous session's data with a new SessionData before anything in this
        // session writes to it.
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session = new PlayerProfile.SessionData();
        
        if (SingletonMonoBehaviour<RichPresenceManager>.Instance != null)
        {
            SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Surviving, "1");
        }

        // Counted when the session starts, while CompletedRuns is counted only at session end.
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Statistics.Runs++;
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();

        SingletonMonoBehaviour<UI_Manager>.Instance.RootCanvas.worldCamera = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef;
        SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Steady.gameObject.SetActive(false);

        SingletonMonoBehaviour<WorldCameraManager>.Instance.FollowingCamera_SetBaseZoom(
            SingletonMonoBehaviour<GameSettings>.Instance.Options.Gameplay.CameraZoom);
        SingletonMonoBehaviour<WorldCameraManager>.Instance.SetCameraPosition(SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Following, _sceneCameraSetup);
        SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Following.gameObject.SetActive(true);
        SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Following.Follow = SingletonMonoBehaviour<PlayerShip>.Instance.transform;
        SingletonMonoBehaviour<WorldCameraManager>.Instance.ResetCameraShake();

        // Holds a reference to the session's own dictionary, so CollectWeaponStats updates the
        // session data directly.
        _damagePerWeapon = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon;
        
        // Handlers are hooked up in Start, so events raised before Start do not reach this
        // manager.
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnLootPickedUp.Add(IncreaseSessionCoins);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(SaveCollectedCredits);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(SaveTimeSurvived);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(SaveWeaponStats);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnSessionEnded.Add(DisableInteractiveGameElements);
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnLootDropped.Add(CollectWeaponStats);

        float[] cursedSpeedValues = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.EnemiesCursedSpeedModifier).Values;
        PlayerProfile.ShopUpgradeData dataInProfile;
        dataInProfile = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.EnemiesCursedSpeedModifier);
        // The speed is indexed by the purchased level; with no purchase record, index 0 is used.
        // For example, level 2 reads Values[2].
        if (dataInProfile != null)
        {
            CursedSpeed = cursedSpeedValues[dataInProfile.CurrentLevel];
        }
        else
        {
            CursedSpeed = cursedSpeedValues[0];
        }
    }

    /// <summary>
    /// Each loot drop adds 1 to the killing weapon's Damage, which SaveWeaponStats later sums as
    /// kills. Drops with WeaponId.None, or from weapons not already keyed in the session
    /// dictionary, are ignored.
    /// </summary>
    public void CollectWeaponStats(GameObject g, DamageInfo dmg)
    {
        if (dmg.WeaponId == WeaponId.None)
        {
            return;
        }
        if (_damagePerWeapon.ContainsKey(dmg.WeaponId))
        {
            _damagePerWeapon[dmg.WeaponId].Damage += 1;

        }
    }

    /// <summary>
    /// Each CoinLoot pickup is one credit; other loot types are ignored.
    /// </summary>
    public void IncreaseSessionCoins(Loot loot)
    {
        if (loot is CoinLoot)
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected += 1;
        }
    }

    /// <summary>
    /// Every weapon in the session dictionary adds its count to the total kills. Each one except
    /// AutoAim and ActivatableBomb also counts as picked once for this run, by bumping its existing
    /// WeaponPicks entry or adding one at 1.
    /// </summary>
    public void SaveWeaponStats()
    {
        float kills = 0;
        var weapons = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.WeaponsPicks;
        foreach (KeyValuePair<WeaponId, PlayerProfile.WeaponStats> pair in _damagePerWeapon)
        {
            kills += pair.Value.Damage;
            if (pair.Key != WeaponId.AutoAim && pair.Key != WeaponId.ActivatableBomb)
            {
                bool isNewPick = true;
                for (int i = 0; i < weapons.Count; i++)
                {
                    if (weapons[i].id == pair.Key)
                    {
                        isNewPick = false;
                        weapons[i].numberOfTimesPicked += 1;
                        break;
                    }
                }
                if (isNewPick)
                {
                    weapons.Add(new PlayerProfile.WeaponPicks(pair.Key, 1));
                }
            }
        }
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.TotalEnemiesKilled += kills;
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
    }

    public void SaveTimeSurvived()
    {
        var profile = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile;

        profile.CompletedRuns++;
        
        profile.TotalPlayerDistanceTraveled += _playerDistanceTraveled;
        profile.TotalTimeSpentOnUpgradeScreen += _timeSpentOnUpgradeScreen;

        // The run counts as a win only when the HUD's remaining time is exactly zero.
        if (SingletonMonoBehaviour<UIGeneralHUD>.Instance.GetRemainingTime() == 0)
        {
            profile.Wins++;
        }
        
        float timeAlive = SingletonMonoBehaviour<UIGeneralHUD>.Instance.GetTimeAlive();
        profile.TotalTimeSurvived += timeAlive;

        // The comparison is strict, so tying the stored record is not a new high score.
        PlayerHasDoneNewHighScore = timeAlive > profile.LongestTimeAlive;
        if (PlayerHasDoneNewHighScore)
        {
            Debug.Log("Longest time saved: " + timeAlive);
            profile.LongestTimeAlive = timeAlive;
        }

        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
    }

    /// <summary>
    /// For example, 100 coins with 20 from the greedy sub ship and a 0.25 shop multiplier give 100
    /// + 20 + 25 = 145 credits, added to both the spendable and the lifetime totals.
    /// </summary>
    public void SaveCollectedCredits()
    {
        int extraCreditsFromCurseGreedship = CalculateCreditsFromGreedyShip();
        int extraCreditsFromShopUpgrade = CalculateExtraCreditsFromShopUpgrade();
        
        var sessionCredits = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected + extraCreditsFromCurseGreedship + extraCreditsFromShopUpgrade;
        var profile = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile;
        profile.MetaCurrency += sessionCredits;
        profile.TotalCreditsCollected += sessionCredits;
        
        SingletonMonoBehaviour<PlayerProfile>.Instance.MarkAsChanged();
    }
    
    /// <summary>
    /// Returns 0 when the player's sub ship has no Greedy component.
    /// </summary>
    private  int CalculateCreditsFromGreedyShip()
    {
        int extraCreditsFromGreedyShip = 0;
        Greedy greedy = SingletonMonoBehaviour<PlayerShip>.Instance.SubShipRef.GetComponent<Greedy>();
        if (greedy != null)
        {
            extraCreditsFromGreedyShip = greedy.CalculateExtraCredits();
        }

        return extraCreditsFromGreedyShip;
    }
    
    /// <summary>
    /// Multiplies the coins collected by the multiplier for the purchased level, or returns 0 with
    /// no purchase. Mathf.RoundToInt rounds halves to even, so 10 * 0.25 = 2.5 gives 2.
    /// </summary>
    private int CalculateExtraCreditsFromShopUpgrade()
    {
        _extraCreditsMultipliers = SingletonMonoBehaviour<PlayerProfile>.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.ExtraCredits).Values;
        int totalExtraCredits = 0;
        PlayerProfile.ShopUpgradeData shopUpgradeData = SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.ExtraCredits);
        if (shopUpgradeData != null)
        {
            totalExtraCredits =
                Mathf.RoundToInt(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected * _extraCreditsMultipliers[shopUpgradeData.CurrentLevel]); 
        }
        return  totalExtraCredits;
    }

    /// <summary>
    /// Turns off the experience-loot system and hides the player, loot and enemy holders so nothing
    /// keeps interacting after the session ends.
    /// </summary>
    private void DisableInteractiveGameElements()
    {
        SingletonMonoBehaviour<ECSLootManager>.Instance.ECSLootExperienceSystemRef.Enabled = false;
        SingletonMonoBehaviour<PlayerShip>.Instance.gameObject.SetActive(false);
        SingletonMonoBehaviour<LootManager>.Instance.LootHolder.gameObject.SetActive(false);
        SingletonMonoBehaviour<WaveSpawner>.Instance.EnemyHolder.gameObject.SetActive(false);
    }

    /// <summary>
    /// Detaches and hides the following camera only if a WorldCameraManager instance is still
    /// present.
    /// </summary>
    private void OnDisable()
    {
        if (SingletonMonoBehaviour<WorldCameraManager>.Instance != null)
        {
            SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Following.Follow = null;
            SingletonMonoBehaviour<WorldCameraManager>.Instance.ResetCameraShake();
            SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Following.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        HandleAchievements();
        // Height is dropped so only horizontal movement counts. Since _playerPreviousPos starts at
        // the origin, the first frame adds the player's distance from the origin.
        Vector3 playerPos = new Vector3(SingletonMonoBehaviour<PlayerShip>.Instance.transform.position.x, 0, SingletonMonoBehaviour<PlayerShip>.Instance.transform.position.z);
        _playerDistanceTraveled += Vector3.Distance(playerPos, _playerPreviousPos);
        _playerPreviousPos = playerPos;
        if (SingletonMonoBehaviour<UI_Manager>.Instance.UpgradeScreenIsRequested())
        {
            // Uses unscaled time, so the count is unaffected by Time.timeScale.
            _timeSpentOnUpgradeScreen += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Converts time since GameTimeStarted to minutes. A threshold fires only on the frame the
    /// minutes move from below it to at or past it. The index doubles as the Achievement value, and
    /// i + 2 is the presence text. For example, going from 2.98 to 3.01 minutes crosses the
    /// threshold at index 2, giving Achievement 2 and presence "4".
    /// </summary>
    private void HandleAchievements()
    {
        float minutesSincePlayerPlayed = (Time.time - SingletonMonoBehaviour<GameSpeed>.Instance.GameTimeStarted) / 60;
        
        for (int i = 0; i < AchievementTimeCheck.Length; i++)
        {
            if (minutesSincePlayerPlayed >= AchievementTimeCheck[i] && LastTimeCheck < AchievementTimeCheck[i])
            {
                Achievement achievement = (Achievement) i;
                SingletonMonoBehaviour<AchievementManager>.Instance.UnlockAchievement(achievement);
                if (SingletonMonoBehaviour<RichPresenceManager>.Instance != null)
                {
                    SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Surviving, (i + 2).ToString());
                }
            }
        }

        // Updated every frame so each threshold is crossed, and unlocked, at most once per
        // session.
        LastTimeCheck = minutesSincePlayerPlayed;
    }
    
    [SerializeField] private Transform _sceneCameraSetup;

    private Dictionary<WeaponId, PlayerProfile.WeaponStats> _damagePerWeapon = new Dictionary<WeaponId, PlayerProfile.WeaponStats>();
    private float[] _extraCreditsMultipliers;

    public float CursedSpeed;
    private float LastTimeCheck;
    private Vector3 _playerPreviousPos = Vector3.zero;
    private float _playerDistanceTraveled;

    private float _timeSpentOnUpgradeScreen;

    /// <summary>
    /// A static buffer of 1000 colliders, shared through the class rather than through any
    /// instance.
    /// </summary>
    public static Collider[] NonAllocColliders = new Collider[1000];
    
    /// <summary>
    /// Minute thresholds; each position is also the Achievement value that HandleAchievements
    /// unlocks.
    /// </summary>
    private float[] AchievementTimeCheck = {
         1,  2,  3,  4,  5,  6,  7,  8,  9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20};
}
