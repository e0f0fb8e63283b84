/*
 * Debug helper that runs each time a scene named Game loads. It jumps the wave spawner to a chosen
 * wave, moves the game's start time back to match, then grants the player ship upgrades in a
 * coroutine. In random mode it grants level − 1 upgrades drawn from the UI manager's offer list.
 * In picked mode it removes the ship's existing upgrades, grants the inspector slots in order
 * until each reaches its desired level, and mutates weapons marked StartMutated. Both modes pause
 * a random time between grants.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//This GO controls the session when it starts if the debug set 
//automatically a random upgrades to the player            
public class CustomSessionStartManager : MonoBehaviour
{
    [SerializeField] int _startingWaveIndex;

    #region CONSTANTS
    [SerializeField] float _minDelayBetweenUpgrades = 0.1f;
    [SerializeField] float _maxDelayBetweenUpgrades = 0.3f;
    #endregion

    #region RandomUpgrading
    [Space(5)]
    [HideIf(nameof(_startSessionWithPickedUpgrades))]
    [Header("Random")]
    [HorizontalLine(2, color: EColor.Yellow)]
    [SerializeField] int _playerStartingLevel = 1;
    [HideIf(nameof(_startSessionWithPickedUpgrades))]
    [SerializeField] bool _excludeLootMagnetFromUpgrades;
    #endregion

    #region PickedUpgrading
    [Header("Picked")]
    [HorizontalLine(2, color: EColor.Red)]
    [SerializeField] bool _startSessionWithPickedUpgrades;
    [ShowIf(nameof(_startSessionWithPickedUpgrades))]
    [SerializeField] List<PickedUpgrades> _startingUpgrades = new List<PickedUpgrades>(7);
    [ShowIf(nameof(_startSessionWithPickedUpgrades))]
    [Button()]
    public void ResetUpgrades()
    {
        // Rebuilds exactly seven blank slots, each with Id none and a label that matches it.
        _startingUpgrades.Clear();
        for (int i = 0; i < 7; i++)
        {
            _startingUpgrades.Add(new PickedUpgrades());
            _startingUpgrades[i].Reset();
        }
    }
    [ShowIf(nameof(_startSessionWithPickedUpgrades))]
    [Button()]
    public void SetDefaultUpgrades()
    {
        ResetUpgrades();
        _startingUpgrades[0].SetId(IdUpgrade.LootMagnet);
        _startingUpgrades[1].SetId(IdUpgrade.AutoAim);
    }

    [System.Serializable]
    public class PickedUpgrades
    {
        [HideInInspector] public string name = "";
        public IdUpgrade Id;
        [HideIf(nameof(Id), IdUpgrade.none)]
        [AllowNesting] public int DesiredLevel = 1;
        [ShowIf(nameof(ShowMutationBool))]
        [AllowNesting] public bool StartMutated = false;

        //Methods
        public void Reset()
        {
            Id = IdUpgrade.none;
            name = Id.ToString();
            DesiredLevel = 1;
            StartMutated = false;
        }
        public void SetId(IdUpgrade id)
        {
            Id = id;
            name = id.ToString();
        }

        public bool ShowMutationBool()
        {
            // The mutation toggle is hidden for empty slots and for LootMagnet.
            return Id != IdUpgrade.none && Id != IdUpgrade.LootMagnet;
        }
    }
    #endregion

    private void OnValidate()
    {
        // Keeps the random delay range ordered by raising the maximum to the minimum.
        if(_minDelayBetweenUpgrades > _maxDelayBetweenUpgrades)
        {
            _maxDelayBetweenUpgrades = _minDelayBetweenUpgrades;
        }
        if (!_startSessionWithPickedUpgrades)
        {
            return;
        }
        for (int i = 0; i < _startingUpgrades.Count; i++)
        {
            // The hidden name field mirrors the Id, so the inspector list labels stay current.
            _startingUpgrades[i].name = _startingUpgrades[i].Id.ToString();
            if (_startingUpgrades[i].Id != IdUpgrade.none)
            {
                // Desired levels of filled slots are clamped to 1–5 with an error logged; for
                // example, 7 becomes 5.
                if (_startingUpgrades[i].DesiredLevel < 1)
                {
                    Debug.LogError("Desired Level must be 1 or higher - " +_startingUpgrades[i].Id.ToString());
                    _startingUpgrades[i].DesiredLevel = 1;
                }
                if (_startingUpgrades[i].DesiredLevel > 5)
                {
                    Debug.LogError("Desired Level must be 5 or lower - " + _startingUpgrades[i].Id.ToString());
                    _startingUpgrades[i].DesiredLevel = 5;
                }
            }
        }
    }

    void OnEnable()
    {
        // The handler is subscribed here and removed in OnDisable, so only an enabled manager
        // reacts to scene loads.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name.Equals("Game"))
        {
            SingletonMonoBehaviour<WaveSpawner>.Instance.SetCurrentWaveIndex(_startingWaveIndex);
            // Moving the start time back by the skipped waves' duration keeps elapsed time in step
            // with the wave: index 3 with a 60 s interval moves it back 180 s.
            SingletonMonoBehaviour<GameSpeed>.Instance.GameTimeStarted = SingletonMonoBehaviour<GameSpeed>.Instance.GameTimeStarted - (_startingWaveIndex * SingletonMonoBehaviour<WaveSpawner>.Instance.TimeIntervalBetweenWaves);

            if (_startSessionWithPickedUpgrades)
            {
                StartCoroutine(UpgradePlayerProcedurallyWithPickedWeapons());
            }
            else
            {
                StartCoroutine(UpgradePlayerWithRandomWeapons());
            }
        }
    }

    #region PlayerUpgrading
    IEnumerator UpgradePlayerWithRandomWeapons()
    {
        var upgradeHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();

        yield return new WaitForSeconds(1);

        // The level is set first, then level − 1 grants follow, so starting level 5 gives 4 random
        // upgrades and level 1 gives none.
        upgradeHandler.CurrentLevel = _playerStartingLevel;

        //Main loop
        for (int i = 0; i < _playerStartingLevel - 1; i++)
        {
            //Break condition
            if (upgradeHandler == null)
            {   
                // Unity reports a destroyed handler as null, so granting ends early if the ship is
                // gone.
                break;
            }

            //Gather an upgrade from the pool
            var pool = SingletonMonoBehaviour<UI_Manager>.Instance.CreateRandomList_6SlotVersion();
            if (_excludeLootMagnetFromUpgrades)
            {
                for (int u = 0; u < pool.Count; u++)
                {
                    // Only the first LootMagnet entry is removed.
                    if (pool[u].ID == IdUpgrade.LootMagnet)
                    {
                        pool.RemoveAt(u);
                        break;
                    }
                }
            }
            if (pool.Count <= 0)
            {   //Breakcondition again
                break;
            }
            var randomIndex = Random.Range(0, pool.Count);
            var randomUpgrade = pool[randomIndex];

            //Give the upgrade to the player
            if (!randomUpgrade.IsCreated)
            {
                upgradeHandler.AddNewUpgrade(randomUpgrade);
            }
            else
            {
                // An upgrade the ship already has is raised one level from its current
                // UpgradeLevel.
                upgradeHandler.LevelUpExistingUpgrade(randomUpgrade, randomUpgrade.UpgradeLevel + 1);
            }

            //Short delay
            var randomDelay = Random.Range(_minDelayBetweenUpgrades, _maxDelayBetweenUpgrades);
            yield return new WaitForSeconds(randomDelay);
        }
        yield break;
    }
    IEnumerator UpgradePlayerProcedurallyWithPickedWeapons()
    {
        //References
        var upgradeHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        //Clear starter upgrades
        DestroyPrexistingUpgradesFromPlayer();
        // Destroy takes effect at the end of the frame, so waiting one frame lets the old upgrade
        // objects go before the session's weapon stats and the handler's lists are cleared.
        yield return null;
        SingletonMonoBehaviour<PlayerProfile>.Instance.ActiveProfile.Session.StatsPerWeapon.Clear();
        upgradeHandler.CurrentShipUpgrades.Clear();
        upgradeHandler.NumberOfUpgradesPerType.Clear();
        upgradeHandler.CurrentLevel = 0;

        //Calculate how many times to upgrade player
        var numberOfTimesToUpgradePlayer = 0;
        for (int i = 0; i < _startingUpgrades.Count; i++)
        {
            if(_startingUpgrades[i].Id != IdUpgrade.none)
            {
                // Each filled slot needs DesiredLevel grants; for example, LootMagnet at 2 and
                // AutoAim at 1 give 3.
                numberOfTimesToUpgradePlayer = numberOfTimesToUpgradePlayer + _startingUpgrades[i].DesiredLevel;
            }
        }

        // The handler's level is set to grants − 1: the slots include the two starter upgrades
        // (SetDefaultUpgrades), which the random path keeps, adding N−1 grants at level N.
        upgradeHandler.CurrentLevel = numberOfTimesToUpgradePlayer - 1;

        //Main loop
        for (int i = 0; i < numberOfTimesToUpgradePlayer; i++)
        {
            //Break condition
            if (upgradeHandler == null)
            {
                break;
            }

            var upgradesList = GetUpgradesList(upgradeHandler);
            // An empty list means every slot is at its desired level or has no match in
            // AllUpgrades, so granting stops early.
            if (upgradesList.Count <= 0)
            {
                break;
            }
            // Taking the first candidate finishes each slot before the next, since a slot leaves
            // the list only once its existing upgrade reaches DesiredLevel.
            var nextUpgrade = upgradesList[0];

            //Give the upgrade to the player
            if (!nextUpgrade.IsCreated)
            {
                upgradeHandler.AddNewUpgrade(nextUpgrade);
            }
            else
            {
                upgradeHandler.LevelUpExistingUpgrade(nextUpgrade, nextUpgrade.UpgradeLevel + 1);
            }

            //Mutate if its required
            for (int u = 0; u < _startingUpgrades.Count; u++)
            {
                // Only weapon upgrades are mutated, and only those whose slot asks for it and that
                // are not mutated yet; the handler's own reference is mutated, not the candidate.
                if(nextUpgrade.UpgType == TypeUpgrade.Weapon && _startingUpgrades[u].Id == nextUpgrade.ID)
                {
                    if (_startingUpgrades[u].StartMutated && !nextUpgrade.IsMutated)
                    {
                        upgradeHandler.GetExistingUpgradeRef(nextUpgrade.ID).Mutate();
                    }
                }
            }

            //Short delay
            var randomDelay = Random.Range(_minDelayBetweenUpgrades, _maxDelayBetweenUpgrades);
            yield return new WaitForSeconds(randomDelay);
        }
        yield break;
    }
    #endregion

    #region PlayerUtils
    void DestroyPrexistingUpgradesFromPlayer()
    {
        var existingUpgrades = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponentsInChildren<ShipUpgrades>();
        foreach (var upgrade in existingUpgrades)
        {
            // Whole child objects carrying ShipUpgrades are destroyed, not just the components.
            Destroy(upgrade.gameObject);
        }
    }

    List<ShipUpgrades> GetUpgradesList(PlayerUpgradesHandler upgHandler)
    {
        List<ShipUpgrades> shipUpgradesList = new List<ShipUpgrades>();
        for (int i = 0; i < _startingUpgrades.Count; i++)
        {
            for (int u = 0; u < SingletonMonoBehaviour<UI_Manager>.Instance.AllUpgrades.Length; u++)
            {
                if (_startingUpgrades[i].Id == SingletonMonoBehaviour<UI_Manager>.Instance.AllUpgrades[u].ID)
                {
                    //Consult the upgrade in the handler
                    var existingUpgrade = upgHandler.GetExistingUpgradeRef(_startingUpgrades[i].Id);
                    // When the handler has no upgrade with this Id, the AllUpgrades entry itself
                    // becomes the candidate. The grant loop then sends it to AddNewUpgrade or
                    // LevelUpExistingUpgrade according to its IsCreated flag.
                    if(existingUpgrade != null)
                    {
                        //Add it only if below desired level
                        if (existingUpgrade.UpgradeLevel < _startingUpgrades[i].DesiredLevel)
                        {
                            shipUpgradesList.Add(existingUpgrade);
                        }
                    }
                    else
                    {
                        //Add random upgrade ref
                        shipUpgradesList.Add(SingletonMonoBehaviour<UI_Manager>.Instance.AllUpgrades[u]);
                    }
                }
            }
        }
        return shipUpgradesList;
    }
    #endregion

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
