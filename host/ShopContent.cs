// The ShopData asset (PlayerProfile.ShopDataRef): costs and values per level of every shop upgrade the game reads.
using UnityEngine;

public static class ShopContent
{
    static ShopData _data;

    /// <summary>Values[0] is the unbought level, then one value per cost (ShopData.cs). All numbers are invented
    /// tuning values, small enough that a few runs' credits reach every level.</summary>
    static readonly (ShopUpgradeType id, int[] costs, float[] values)[] Items =
    {
        (ShopUpgradeType.ExtraHealth, new[] { 50, 100, 200 }, new[] { 0f, 1f, 2f, 3f }),                     // extra hit points
        (ShopUpgradeType.IncreaseInvulnerabilityDuration, new[] { 40, 80, 160 }, new[] { 1f, 1.25f, 1.5f, 1.75f }), // seconds
        (ShopUpgradeType.PlayerSpeedModifier, new[] { 30, 60, 120 }, new[] { 1f, 1.1f, 1.2f, 1.3f }),         // speed multiplier
        (ShopUpgradeType.BoostSpeedOnDamage, new[] { 40, 80 }, new[] { 1f, 1.25f, 1.5f }),                    // speed multiplier while hit
        (ShopUpgradeType.IncreaseRerollAttempts, new[] { 50, 100, 150 }, new[] { 1f, 2f, 3f, 4f }),           // rerolls per run
        (ShopUpgradeType.EvoThreshold, new[] { 100, 200 }, new[] { 6f, 5f, 4f }),                             // weapon level to evolve
        (ShopUpgradeType.EnemiesCursedSpeedModifier, new[] { 25, 50 }, new[] { 1f, 1.15f, 1.3f }),            // enemy speed multiplier
        (ShopUpgradeType.LootMagnetExtraRange, new[] { 30, 60, 90 }, new[] { 0f, 0.1f, 0.2f, 0.3f }),         // added pickup range factor
        (ShopUpgradeType.ActivateableBomb, new[] { 60, 120 }, new[] { 20f, 26f, 32f }),                       // bomb radius
        (ShopUpgradeType.ExtraCredits, new[] { 50, 100, 200 }, new[] { 0f, 0.1f, 0.2f, 0.3f }),               // extra credits fraction
    };

    public static ShopUpgradeType[] Types => System.Array.ConvertAll(Items, i => i.id);

    public static ShopData Data()
    {
        if (_data != null) return _data;
        _data = ScriptableObject.CreateInstance<ShopData>();
        _data.name = "ShopData";
        _data.ShopItems = System.Array.ConvertAll(Items, i => new ShopItemSpecs
        {
            name = i.id.ToString(), Id = i.id, CostPerUpgradeLevel = i.costs, Values = i.values,
        });
        return _data;
    }
}
