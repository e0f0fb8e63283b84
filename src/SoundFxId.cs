/// <summary>
/// Sound effect ids with None at 0 and Count last at 4.
/// </summary>
public enum SoundFxId
{
    None,
    UISelectorMove,
    UISelectorAccept,
    UIError,
    Count
}
