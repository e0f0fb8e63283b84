/*
 * Raises the player ship's movement speed by the bonus for the current level. Each upgrade takes
 * back the previous level's bonus before adding the new one.
 */
using UnityEngine;


public class GeometrySurvivor_Haste : ShipUpgrades
{

    public float[] MovementBonus;

    public override void Initialize()
    {
        base.Initialize();
        WaveSpawner.Instance.PlayerShip.GetComponent<PlayerShip>().MovementSpeed += MovementBonus[0];
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        WaveSpawner.Instance.PlayerShip.GetComponent<PlayerShip>().MovementSpeed -= MovementBonus[newLevel - 1];
        WaveSpawner.Instance.PlayerShip.GetComponent<PlayerShip>().MovementSpeed += MovementBonus[newLevel];
    }
}
