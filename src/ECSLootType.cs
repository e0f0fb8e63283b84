/// <summary>
/// Loot kinds: experience or credit, as values 0 and 1.
/// </summary>
public enum ECSLootType
{
    Experience,
    Credit,
}
