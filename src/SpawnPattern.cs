/// <summary>
/// Spawn layouts; randomDiscAroundPlayer is 0 and therefore the default.
/// </summary>
public enum SpawnPattern
{
    randomDiscAroundPlayer,
    randomAwayFromPlayer,
    circular,
    polygonial,
    filledRectangle,
}
