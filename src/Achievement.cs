/// <summary>
/// Twenty survival achievements; COUNT comes last, so its value, 20, equals how many precede it.
/// </summary>
public enum Achievement
{
    SURVIVE1,
    SURVIVE2,
    SURVIVE3,
    SURVIVE4,
    SURVIVE5,
    SURVIVE6,
    SURVIVE7,
    SURVIVE8,
    SURVIVE9,
    SURVIVE10,
    SURVIVE11,
    SURVIVE12,
    SURVIVE13,
    SURVIVE14,
    SURVIVE15,
    SURVIVE16,
    SURVIVE17,
    SURVIVE18,
    SURVIVE19,
    SURVIVE20,
    COUNT
}
