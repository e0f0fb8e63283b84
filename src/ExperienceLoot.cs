using UnityEngine;

public class ExperienceLoot : Loot
{
    public int GainedXP;
    public ECSModelManagedByScript ECSModelRef;
    

    private void Awake()
    {
        GPUInstanceGroup = SingletonMonoBehaviour<GPUInstancing>.Instance.Experience;
        ECSModelRef.Create(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.Experience);
    }

    private void OnDestroy()
    {
    }

    public override void PickUp()
    {
        PlayerUpgradesHandler playerShip = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip
            .GetComponent<PlayerUpgradesHandler>();

        // The running total is read back from the ship's PlayerUpgradesHandler on every pickup,
        // not from this loot.
        playerShip.CurrentXP += GainedXP;

        // Any XP beyond the threshold is dropped when CurrentXP resets to 0, and one pickup raises
        // the level by one at most.
        if (playerShip.CurrentXP >= playerShip.GetNextLevelExperienceThreshold())
        {
            playerShip.CurrentXP = 0;
            playerShip.CurrentLevel++;

            SingletonMonoBehaviour<UI_Manager>.Instance.RequestUpgradeScreen();
        }
    }
}
