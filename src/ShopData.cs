/*
 * Holds the shop's upgrade specs as an asset: each item has per-level costs and values, and Values
 * has one more entry than the costs so that index 0 is the default before any purchase.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

[Serializable]
public class ShopItemSpecs
{
    [HideInInspector]
    public string name;
    public ShopUpgradeType Id;
    public int[] CostPerUpgradeLevel;
    public float[] Values;
}

[CreateAssetMenu]
public class ShopData : ScriptableObject
{
    public ShopItemSpecs[] ShopItems;

    private void OnValidate()
    {
        for (int i = 0; i < ShopItems.Length; i++)
        {
            ShopItems[i].name = Helpers.AddSpaceAfterCapitalLetter(ShopItems[i].Id.ToString());
            if (ShopItems[i].Values.Length - 1 != ShopItems[i].CostPerUpgradeLevel.Length)
            {
                Debug.LogError("The length of values array MUST be the length of the costs array PLUS ONE in order to include the default value!");
            }
        }
    }

    public ShopItemSpecs GetShopItemSpecs(ShopUpgradeType id)
    {
        for (int i = 0; i < ShopItems.Length; i++)
        {
            if (ShopItems[i].Id == id)
            {
                return ShopItems[i];
            }
        }

        // Returns null when no item has the id; on duplicate ids the first match wins.
        return null;
    }
}
