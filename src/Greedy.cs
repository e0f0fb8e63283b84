/*
 * Greedy sub-ship computes a level-up threshold from the upgrade handler's current level, and
 * bonus credits in proportion to this session's collected credits.
 */
using UnityEngine;


public class Greedy : PlayerSubShip
{
    [SerializeField][Tooltip("value of 1 means: +100% of coins, double the amount collected")] float _extraCreditsPercentage = 1;
    PlayerUpgradesHandler _upgradeHandler;

    void Start()
    {
        _upgradeHandler = GetComponentInParent<PlayerUpgradesHandler>();
    }

    public int LevelUpThreshold()
    {
        // Level 3 gives 3 * 10 * 2 = 60.
        return _upgradeHandler.CurrentLevel * 10 * 2;
    }

    public int CalculateExtraCredits()
    {
        // With 25 credits collected and the default factor of 1, the bonus is 25, which doubles
        // the total.
        return Mathf.RoundToInt(SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected * _extraCreditsPercentage);
    }
}
