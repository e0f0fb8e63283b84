/// <summary>
/// Off is 0 and On is 1, matching 0/1 flag values.
/// </summary>
public enum ToggleOption
{
    Off,
    On
}
