/// <summary>
/// Presence states; Menu is 0 and therefore the default value.
/// </summary>
public enum PresenceId
{
    Menu,
    Loading,
    Surviving,
    Statistics,
}
