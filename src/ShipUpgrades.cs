/*
 * Base component for ship upgrades. It holds display data, the current level, the mutation flag,
 * and shortcuts to the player ship and the ECS system, both looked up through singletons on each
 * access. Derived classes override the virtual hooks, while the base versions set IsCreated,
 * UpgradeLevel and IsMutated for derived code to read.
 */
using UnityEngine;

[DisallowMultipleComponent]
public abstract class ShipUpgrades : MonoBehaviour
  {
    public PlayerShip PlayerShipRef => SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.GetComponent<PlayerShip>();
    public ECSManagerSystem ECSManagerRef => SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;

    public IdUpgrade ID;
    public TypeUpgrade UpgType;
    public TextData Title;
    public TextData Description;
    public TextData DetailsTitle;
    public TextData DetailsDescription;
    public TextData EvoDetails; 
    public TextData MutationDescription;
    public Sprite Icon;

    public int UpgradeLevel;
    public int MaxUpgrades;
    /// <summary>
    /// Not serialized, so it starts false and is set only by Initialize.
    /// </summary>
    [System.NonSerialized] public bool IsCreated;
    public bool CanEvolve;
    public bool IsMutated;

    public virtual void Initialize()
    {
        IsCreated = true;

        if (ID == IdUpgrade.none)
            Debug.LogWarning("you should add ID to this " + gameObject.name + " upgrade");

        if (UpgType == TypeUpgrade.none)
            Debug.LogError("you must add TYPE to this " + gameObject.name + " upgrade");

        // Every ID other than LootMagnet sets CanEvolve to true; for LootMagnet the serialized
        // value is kept.
        if (ID == IdUpgrade.AutoAim)
            CanEvolve = true;
        else if (ID != IdUpgrade.LootMagnet)
            CanEvolve = true;
    }
    /// <summary>
    /// Disables this upgrade.
    /// </summary>
    public virtual void Disable()
    {
        // Deactivating the GameObject also stops every coroutine running on it.
        gameObject.SetActive(false);
    }
    /// <summary>
    /// This method is called when the Player selects this Upgrade.
    /// </summary>
    public virtual void OnUpgradedToLevel(int newLevel)
    {
        UpgradeLevel = newLevel;
    }
    /// <summary>
    /// This method is called when the Player selects a mutation Upgrade.
    /// </summary>
    [NaughtyAttributes.Button]
    public virtual void Mutate()
    {
        IsMutated = true;
    }

    /// <summary>
    /// Returns null unless a derived class supplies numbers for its details description.
    /// </summary>
    public virtual float[] GetNumbersForDetailsDescription() { return null; }
  }
