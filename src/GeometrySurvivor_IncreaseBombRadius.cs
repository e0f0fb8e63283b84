/*
 * Holds extra bomb radius values per level; both overrides only pass through to the base class.
 */
using UnityEngine;


public class GeometrySurvivor_IncreaseBombRadius : ShipUpgrades
{

    public float[] ExtraRadius = new float[1];

    public override void Initialize()
    {
        base.Initialize();
        

    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
    }
}
