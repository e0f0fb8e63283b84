/*
 * An experience orb that adds GainedXP to the player's upgrades handler and can raise the player's
 * level. Awake hooks the orb into the experience GPU instance group and creates its ECS model.
 */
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
        PlayerUpgradesHandler upgradesHandler = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip
            .GetComponent<PlayerUpgradesHandler>();

        upgradesHandler.CurrentXP += GainedXP;

        // Any XP over the threshold is discarded, so one pickup raises the level by at most one.
        // For example, 8 + 5 = 13 against a threshold of 10 resets to 0 and drops the extra 3.
        if (upgradesHandler.CurrentXP >= upgradesHandler.GetNextLevelExperienceThreshold())
        {
            upgradesHandler.CurrentXP = 0;
            upgradesHandler.CurrentLevel++;

            SingletonMonoBehaviour<UI_Manager>.Instance.RequestUpgradeScreen();
        }
    }
}
