/*
 * Drives one slot on the upgrade-choice screen, which offers either a ship upgrade (new or
 * levelled up) or a maxed-out fallback reward of credits or a bomb. An UpdateDetails overload
 * fills the localized texts and sets the slot type. OnPick then applies the choice that matches
 * that type: add credits, schedule an explosion, or add or level up the upgrade through
 * PlayerUpgradesHandler.
 */
using Assets.SimpleLocalization.Scripts;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Image;

public class UIVampireUpgradeSlot : MonoBehaviour
{
    /// <summary>
    /// None means the slot carries an upgrade; Credits and Bomb are fallback rewards.
    /// </summary>
    public enum MaxedOutPlayerSlotType
    {
        None,
        Credits,
        Bomb
    }

    public LocalizeTextTMP Title;
    public LocalizeTextTMP Description;

    public LocalizeTextTMP DetailsTitle;
    public LocalizeTextTMP DetailsDescription;

    public LocalizeTextTMP Level;

    public ShipUpgrades UpgradeRef;
    public GameObject SelectedImage;
    public GameObject UnselectedImage;
    public Image IconRef;

    /// <summary>
    /// These are public but hidden in the inspector, so they are set from code; OnPick and Explode
    /// read them only for the Credits and Bomb slot types.
    /// </summary>
    [HideInInspector] public int CreditAmount;
    [HideInInspector] public float ExplosionRadius;
    [HideInInspector] public float ExplosionDelay;

    public MaxedOutPlayerSlotType _currentSlotType;

    private void Initialize()
    {
        // Runs before each UpdateDetails, so any text that call doesn't set stays empty and
        // nothing is left over from the slot's previous content. Turning off LocalizeOnStart keeps
        // the components from overwriting the assigned text.
        Title.Clear();
        Description.Clear();

        DetailsTitle.Clear();
        DetailsDescription.Clear();

        Level.Clear();

        Title.LocalizeOnStart = false;
        Description.LocalizeOnStart = false;

        DetailsTitle.LocalizeOnStart = false;
        DetailsDescription.LocalizeOnStart = false;

        Level.LocalizeOnStart = false;
    }

    public void SetSelectedState(bool isSelected)
    {
        // Both images are turned off first so that exactly one of them is active afterwards.
        SelectedImage.SetActive(false);
        UnselectedImage.SetActive(false);

        if(isSelected)
        {
            SelectedImage.SetActive(true);
        }
        else
        {
            UnselectedImage.SetActive(true);
        }
    }

    public void UpdateDetails(TextData title, TextData description, MaxedOutPlayerSlotType slotType)
    {
        // The fallback overload fills only the title and description; details and level stay
        // cleared.
        _currentSlotType = slotType;

        Initialize();

        Title.UpdateTextAndApply(title);
        Description.UpdateTextAndApply(description);
    }

    public void UpdateDetails(ShipUpgrades upgrade)
    {
        _currentSlotType = MaxedOutPlayerSlotType.None;

        UpgradeRef = upgrade;

        Initialize();

        Title.UpdateTextAndApply(UpgradeRef.Title);
        IconRef.sprite = upgrade.Icon;

        int nextUpgradeLevel = 0; 
        if (UpgradeRef.IsCreated)
        {
            // For a maximum of 6, level 3 gives next level 4 and shows "3/5", while level 5 gives
            // next level 6 and shows the evolution label.
            nextUpgradeLevel = UpgradeRef.UpgradeLevel + 1;

            if (UpgradeRef.ID == IdUpgrade.LootMagnet)
            {
                Description.UpdateTextAndApply(UpgradeRef.Description);
                DetailsTitle.UpdateTextAndApply(UpgradeRef.DetailsTitle);
                // The numbers are boxed into an object array and used as the description's dynamic
                // format values.
                UpgradeRef.DetailsDescription.DynamicInfo = UpgradeRef.GetNumbersForDetailsDescription().Cast<object>().ToArray();
                DetailsDescription.UpdateTextAndApply(UpgradeRef.DetailsDescription);
                // LootMagnet shows its level against the full MaxUpgrades and never switches to
                // the evolution text.
                string level = UpgradeRef.UpgradeLevel.ToString() + "/" + UpgradeRef.MaxUpgrades.ToString();
                Level.OverrideText(level, FontType.Primary);
            }
            else
            {
                if (nextUpgradeLevel == UpgradeRef.MaxUpgrades)
                {
                    TextData lvlData = new TextData(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_Evolution.TextKey, FontType.Primary);
                    Description.UpdateTextAndApply(UpgradeRef.EvoDetails);
                    Level.UpdateTextAndApply(lvlData);
                }
                else
                {
                    Description.UpdateTextAndApply(UpgradeRef.Description);
                    DetailsTitle.UpdateTextAndApply(UpgradeRef.DetailsTitle);
                    UpgradeRef.DetailsDescription.DynamicInfo = UpgradeRef.GetNumbersForDetailsDescription().Cast<object>().ToArray();
                    DetailsDescription.UpdateTextAndApply(UpgradeRef.DetailsDescription);
                    string level = UpgradeRef.UpgradeLevel.ToString() + "/" + (UpgradeRef.MaxUpgrades - 1).ToString();
                    Level.OverrideText(level, FontType.Primary);
                }
            }
        }
        else
        {
            Description.UpdateTextAndApply(UpgradeRef.Description);

            // An upgrade the ship doesn't own yet shows the "new" label instead of a level count.
            TextData lvlData = new TextData(SingletonMonoBehaviour<LocalizationController>.Instance.GLW_New.TextKey, FontType.Primary);
            Level.UpdateTextAndApply(lvlData);
        }
    }

    public void OnPick()
    {
        if(_currentSlotType == MaxedOutPlayerSlotType.Credits)
        {
            // Adds to the session's CreditsCollected, the same total the statistics screen later
            // displays.
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.CreditsCollected += CreditAmount;
        }
        else if(_currentSlotType == MaxedOutPlayerSlotType.Bomb)
        {
            // Explode runs after ExplosionDelay seconds; nameof keeps the Invoke target in step
            // with the method name.
            Invoke(nameof(Explode), ExplosionDelay);
        }
        else
        {
            if (!UpgradeRef.IsCreated)
            {
                SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>().AddNewUpgrade(UpgradeRef);
                // The slot icons are refreshed only when a new upgrade is added, not on a
                // level-up.
                SingletonMonoBehaviour<UI_Manager>.Instance.UpdateSlotIcons();
            }
            else
            {
                // Asks for exactly one level above the current one.
                SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>().LevelUpExistingUpgrade(UpgradeRef, UpgradeRef.UpgradeLevel + 1);
            }
        }
    }

    private void Explode()
    {
        // Damages enemies within ExplosionRadius of the player's current position at the moment
        // the delayed call fires, tagged as the bomb weapon.
        SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(
            SingletonMonoBehaviour<PlayerShip>.Instance.transform.position, ExplosionRadius,
            1, true, WeaponId.ActivatableBomb);

        SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraShakeForTime(0.4f, 2f);

        // The effect is scaled to twice the radius, matching the diameter of the damaged area.
        SingletonMonoBehaviour<PoolingManager>.Instance.Play(PoolingManager.PoolId.Explosion_Pro_White,
            SingletonMonoBehaviour<PlayerShip>.Instance.transform.position,
            Quaternion.identity, Vector3.one * ExplosionRadius * 2f);
    }
}
