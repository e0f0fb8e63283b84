/// <summary>
/// Upgrade categories; none is 0 and marks an unset value.
/// </summary>
public enum TypeUpgrade
{
    none,
    Weapon,
    Passive,
}
