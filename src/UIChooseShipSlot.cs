/*
 * A slot in the ship-choice menu for one SubShipType, backed by that ship's record in the active
 * player profile. OnEnable creates the record if it is missing, and IsLocked reads and writes it.
 * The menu drives the slot through SetToSelected, SetToUnselected and the ChangeTo_ methods, which
 * set CanBePicked and swap the locked and ship icons. When a slot is pickable, locked and
 * selected, holding the main action button makes Update fill a progress bar, and a full bar pays
 * Cost and unlocks the ship.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIChooseShipSlot : MonoBehaviour
{
    [HideInInspector]
    public bool CanBePicked = false;
    public int WaveReachedRequirement = 0;
    public TextData Title;
    public TextData Description;

    [Space(10)]
    public int Cost = 0;
    /// <summary>
    /// Reads and writes straight through to the profile record for ShipId, so that record must
    /// exist; OnEnable creates it if it is missing.
    /// </summary>
    public bool IsLocked
    {
        get
        {
            return SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetSubShipData(ShipId).IsLocked;
        }
        set
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetSubShipData(ShipId).IsLocked = value;
        }
    }

    public SubShipType ShipId;
    [SerializeField]
    private float _fillingSpeed;

    [Header("Cached Refs")]
    [SerializeField]
    private Image _iconLocked;
    public Image _iconShip;
    [SerializeField]
    private Image _progressIndicator;
    [SerializeField]
    private GameObject[] _selectedObjects;
    [SerializeField]
    private GameObject[] _unselectedObjects;

    /// <summary>
    /// Shows every selected-state object and hides every unselected one; Update treats an active
    /// _selectedObjects[0] as meaning this slot is selected.
    /// </summary>
    public void SetToSelected()
    {
        for (int i = 0; i < _selectedObjects.Length; i++)
        {
            _selectedObjects[i].SetActive(true);
        }

        for (int i = 0; i < _unselectedObjects.Length; i++)
        {
            _unselectedObjects[i].SetActive(false);
        }
    }
    public void SetToUnselected()
    {
        for (int i = 0; i < _selectedObjects.Length; i++)
        {
            _selectedObjects[i].SetActive(false);
        }

        for (int i = 0; i < _unselectedObjects.Length; i++)
        {
            _unselectedObjects[i].SetActive(true);
        }
    }

    /// <summary>
    /// Creates the profile entry on first sight so the IsLocked getter and setter have a record to
    /// work on. Only Default starts unlocked.
    /// </summary>
    private void OnEnable()
    {
        //If this is the first time this subShip is opened, mark as new
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.GetSubShipData(ShipId) == null)
        {
            Debug.Log("New shop upgrade created " + ShipId.ToString());
            PlayerProfile.SubShipData newInstanceSubShipData = new PlayerProfile.SubShipData();
            if (ShipId == SubShipType.Default) //By default make this slot available
            {
                newInstanceSubShipData.IsLocked = false;
            }
            else
            {
                newInstanceSubShipData.IsLocked = true;
            }
            newInstanceSubShipData.ID = ShipId;
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.SubShips.Add(newInstanceSubShipData);
        }
    }

    /// <summary>
    /// Returns false only when the slot cannot be picked, so a pickable but locked slot still
    /// returns true without choosing the ship. An unlocked slot becomes the profile's current ship,
    /// and the menu is hidden.
    /// </summary>
    public bool OnPick()
    {
        if (!CanBePicked) return false;
        if (!IsLocked) //If ship is available, closed the menu
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.CurrentPlayerShipID = ShipId;
            SingletonMonoBehaviour<ChooseShipMenu>.Instance.Hide(true);
        }
        return true;
    }

    public void SetShipIcon(Sprite sprite)
    {
        _iconShip.sprite = sprite;
    }

    /// <summary>
    /// Both the pickable and unpickable states show the locked icon and hide the ship; they differ
    /// only in CanBePicked, which gates OnPick and the hold-to-unlock in Update.
    /// </summary>
    public void ChangeTo_Pickable()
    {
        CanBePicked = true;
        _iconLocked.gameObject.SetActive(true);
        _iconShip.gameObject.SetActive(false);
    }
    public void ChangeTo_Unpickable()
    {
        CanBePicked = false;
        _iconLocked.gameObject.SetActive(true);
        _iconShip.gameObject.SetActive(false);

    }

    public void ChangeTo_Available()
    {
        CanBePicked = true;
        _iconLocked.gameObject.SetActive(false);
        _iconShip.gameObject.SetActive(true); 
    }

    /// <summary>
    /// Hold-to-unlock runs only for a pickable, locked slot. With _fillingSpeed 0.5, holding the
    /// button fills the bar from 0 to 1 in two seconds.
    /// </summary>
    private void Update()
    {
        if (!CanBePicked) return;
        if (!IsLocked) return;

        if (_selectedObjects[0].activeSelf && SingletonMonoBehaviour<ChooseShipMenu>.Instance.MainActionButtonIsPressed)
        {
            _progressIndicator.fillAmount += _fillingSpeed * Time.deltaTime;
            if (_progressIndicator.fillAmount >= 1)
            {
                // After this, IsLocked is false, so later frames return early and the hidden bar
                // is left alone.
                UnlockShip();
                _progressIndicator.gameObject.SetActive(false);
            }
        }
        // Losing selection resets the bar at once. Releasing the button while still selected
        // drains the bar at the same speed it filled, stopping at 0.
        if (!_selectedObjects[0].activeSelf)
        {
            _progressIndicator.fillAmount = 0;
            return;
        }
        if (!SingletonMonoBehaviour<ChooseShipMenu>.Instance.MainActionButtonIsPressed && _progressIndicator.fillAmount > 0)
        {
            _progressIndicator.fillAmount -= _fillingSpeed * Time.deltaTime;
            if (_progressIndicator.fillAmount <= 0)
            {
                _progressIndicator.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Deducts Cost from the profile's MetaCurrency and clears the lock in the profile record. It
    /// then asks the menu to refresh its buttons and this slot's description so the change shows at
    /// once.
    /// </summary>
    private void UnlockShip()
    {
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.MetaCurrency -= Cost;
        IsLocked = false;

        SingletonMonoBehaviour<ChooseShipMenu>.Instance.ToggleButtonsBasedOnAvailability();
        SingletonMonoBehaviour<ChooseShipMenu>.Instance.UpdateDescriptionUI(this);
    }

}
