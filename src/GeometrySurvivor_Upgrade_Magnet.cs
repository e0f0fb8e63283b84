/*
 * Sets the loot pickup sphere's radius to BaseRange × (the level's multiplier + a shop bonus).
 * Loot that enters the sphere is marked to be pulled toward the ship.
 */
using UnityEngine;

public class GeometrySurvivor_Upgrade_Magnet : ShipUpgrades
{
    public float[] PickupRangePerLevel = new float[1];
    public float BaseRange; 
    public SphereCollider SphereColliderRef;

    private float[] _shopUgradeAddends;
    private float _currentShopUpgradeAddend;
    
    void Start()
    {
        _shopUgradeAddends = PlayerProfile.Instance.ShopDataRef.GetShopItemSpecs(ShopUpgradeType.LootMagnetExtraRange).Values;
        PlayerProfile.ShopUpgradeData shopUpgradeData = PlayerProfile.Instance.ActiveProfile.GetShopUpgradeData(ShopUpgradeType.LootMagnetExtraRange);

        if (shopUpgradeData == null)
        {
            // Without saved shop data the first shop value is used; otherwise the shop values are
            // indexed by the bought level.
            _currentShopUpgradeAddend = _shopUgradeAddends[0];
        }
        else
        {
            _currentShopUpgradeAddend = _shopUgradeAddends[shopUpgradeData.CurrentLevel];
        }

        // For example, BaseRange 10 with multiplier 1 and shop addend 0.2 gives a radius of 12.
        SphereColliderRef.radius = BaseRange * (PickupRangePerLevel[0] + _currentShopUpgradeAddend);
    }
    
    public override void OnUpgradedToLevel(int newLevel)
    {
        base.OnUpgradedToLevel(newLevel);
        
        SphereColliderRef.radius = BaseRange * (PickupRangePerLevel[newLevel] + _currentShopUpgradeAddend);
    }

    public float GetCurrentPullRadius()
    {
        return BaseRange * (PickupRangePerLevel[UpgradeLevel] + _currentShopUpgradeAddend);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.activeSelf == false)
        {
            return;
        }

        Loot loot = other.GetComponentInParent<Loot>();

        if (loot != null)
        {
            loot.GetComponent<Collider>().enabled = false;
            loot.PullTowardsShip = true;
        }
    }

    public override float[] GetNumbersForDetailsDescription()
    {
        // Reports the next level's gain in percent, rounded, so 1.0 to 1.25 gives 25; this needs
        // an entry at UpgradeLevel + 1.
        return new float[] { Mathf.RoundToInt(100f * (PickupRangePerLevel[UpgradeLevel + 1] - PickupRangePerLevel[UpgradeLevel])) };
    }
}
