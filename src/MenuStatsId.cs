/// <summary>
/// Menu statistic kinds; none is 0 and marks an unset stat.
/// </summary>
public enum MenuStatsId
{
    none,
    FavouriteWeapon,
    LeastFavouriteWeapon,
    TotalTimeSurvived,
    TotalEnemiesKilled,
    WinRate,
    CompletedRuns,
    Wins,
    TotalCredits,
    DistanceTraveled,
    TimeSpentOnUpg,
    AvgTimeSurvived
}
