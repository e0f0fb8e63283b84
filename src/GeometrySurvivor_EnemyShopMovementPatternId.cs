/// <summary>
/// Enemy movement patterns; FlyTowardsYou is 0 and so the default.
/// </summary>
public enum GeometrySurvivor_EnemyShopMovementPatternId
{
    FlyTowardsYou,
    Diver,
    SpecificDirectionBackAndForth,
    RoamRandomDirection,
    LaunchTowardsYourPositionRightNow,
    Annoyer,
}
