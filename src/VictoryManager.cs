using System.Collections;
using UnityEngine;

/// <summary>
/// Ends a run that survived every wave. It mirrors the defeat path (PlayerHealth.Die and
/// UI_Manager.ShowDefeat): the ship is made safe, its weapons stopped and the enemies cleared first, so
/// no weapon acts on a destroyed enemy; then the session is ended (which deactivates the ship) and the
/// victory screen shown.
/// </summary>
public class VictoryManager : SingletonMonoBehaviour<VictoryManager>
{
    /// <summary>
    /// Seconds the weapons take to shrink or retract when disabled; the victory screen waits as long.
    /// </summary>
    public float DisableUpgradeDuration = 1f;

    void Start()
    {
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnPlayerHasSurvivedFor20Min.Add(OnPlayerHasSurvived);
    }

    void OnPlayerHasSurvived()
    {
        StartCoroutine(Victory());
    }

    IEnumerator Victory()
    {
        WaveSpawner spawner = SingletonMonoBehaviour<WaveSpawner>.Instance;
        GameObject playerShip = spawner.PlayerShip;
        playerShip.GetComponent<PlayerHealth>().AddInvulnerability();
        spawner.gameObject.SetActive(false);

        // Disabled while the ship is still active: OnSessionEnded deactivates it below.
        foreach (ShipUpgrades upgrade in playerShip.GetComponent<PlayerUpgradesHandler>().CurrentShipUpgrades)
        {
            upgrade.Disable();
        }

        ECSManagerSystem ecsManager = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;
        ecsManager.DestroyAllEnemyShips(true);
        spawner.AliveEnemyShips.Clear();
        spawner.AliveEnemyShipsECS.Clear();

        // Same short delay as the defeat path, so the enemy destruction finishes first.
        yield return new WaitForSeconds(0.1f);
        ecsManager.DestroyLoot();
        ecsManager.DestroyProjectiles();

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnSessionEnded();

        yield return StartCoroutine(SingletonMonoBehaviour<UIGeneralHUD>.Instance.FadingOutHUD());
        yield return new WaitForSeconds(DisableUpgradeDuration);
        SingletonMonoBehaviour<UIGeneralHUD>.Instance.GeneralUI.SetActive(false);
        SingletonMonoBehaviour<UI_Manager>.Instance.ShowVictory();
    }
}
