using UnityEngine;

/// <summary>
/// A credit pickup. SessionManager.IncreaseSessionCoins counts it through OnLootPickedUp, so
/// picking it up needs nothing more here.
/// </summary>
public class CoinLoot : Loot
{
    private void Awake()
    {
        GPUInstanceGroup = SingletonMonoBehaviour<GPUInstancing>.Instance.Credit;
    }

    public override void PickUp()
    {
    }
}
