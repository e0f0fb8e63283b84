/// <summary>
/// Patrol path modes; localLinear is 0 and therefore the default.
/// </summary>
public enum PatrolMode
{
    localLinear,
    globalLinear,
    globalCurved
}
