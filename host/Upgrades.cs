// The upgrade (weapon) prefabs and the sub-ship prefabs (filled in by the upgrades and ships issues).
using UnityEngine;

public static class Upgrades
{
    /// <summary>One ShipUpgrades prefab per IdUpgrade the game has.</summary>
    public static ShipUpgrades[] All() => new ShipUpgrades[0];
}
