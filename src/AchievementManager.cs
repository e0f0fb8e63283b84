using Steamworks;
using UnityEngine;

/// <summary>
/// Unlocks the platform's achievements. Lives in the SteamPlatform scene, so it outlives menu and
/// game; SessionManager calls it every whole minute survived.
/// </summary>
public class AchievementManager : SingletonMonoBehaviour<AchievementManager>
{
    protected override void Awake()
    {
        base.Awake();
        if (!SteamAPI.Init())
        {
            Debug.LogWarning("Steam is not running: achievements are not recorded.");
        }
    }

    /// <summary>
    /// Sets the achievement named after the enum value and stores it; one already unlocked is left
    /// alone.
    /// </summary>
    public void UnlockAchievement(Achievement achievement)
    {
        string id = achievement.ToString();
        if (SteamUserStats.GetAchievement(id, out bool achieved) && achieved)
        {
            return;
        }

        if (SteamUserStats.SetAchievement(id))
        {
            SteamUserStats.StoreStats();
        }
    }
}
