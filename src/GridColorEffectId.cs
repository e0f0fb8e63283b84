/// <summary>
/// Grid colouring modes; Default is 0, Inverse is 1.
/// </summary>
public enum GridColorEffectId
{
    Default,
    Inverse,
}
