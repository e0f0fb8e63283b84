using System.Collections;
using UnityEngine;

/// <summary>
/// Ends a run that survived every wave. It mirrors the defeat path (PlayerHealth.Die and
/// UI_Manager.ShowDefeat): the player is made safe, the arena cleared, the session ended once, the
/// weapons disabled, and then the victory screen is shown.
/// </summary>
public class VictoryManager : SingletonMonoBehaviour<VictoryManager>
{
    /// <summary>
    /// Seconds the weapons take to shrink or retract when disabled; the victory screen waits as long.
    /// </summary>
    public float DisableUpgradeDuration = 1f;

    private bool _sessionHasEnded;

    void Start()
    {
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnPlayerHasSurvivedFor20Min.Add(OnPlayerHasSurvived);
    }

    void OnPlayerHasSurvived()
    {
        if (_sessionHasEnded)
        {
            return;
        }

        _sessionHasEnded = true;
        StartCoroutine(Victory());
    }

    IEnumerator Victory()
    {
        GameObject playerShip = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip;
        playerShip.GetComponent<PlayerHealth>().AddInvulnerability();
        SingletonMonoBehaviour<WaveSpawner>.Instance.gameObject.SetActive(false);

        ECSManagerSystem ecsManager = SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef;
        ecsManager.DestroyAllEnemyShips(true);
        SingletonMonoBehaviour<WaveSpawner>.Instance.AliveEnemyShips.Clear();

        // Same short delay as the defeat path, so the enemy destruction finishes first.
        yield return new WaitForSeconds(0.1f);
        ecsManager.DestroyLoot();
        ecsManager.DestroyProjectiles();

        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.Raise_OnSessionEnded();
        foreach (ShipUpgrades upgrade in playerShip.GetComponent<PlayerUpgradesHandler>().CurrentShipUpgrades)
        {
            upgrade.Disable();
        }

        yield return StartCoroutine(SingletonMonoBehaviour<UIGeneralHUD>.Instance.FadingOutHUD());
        yield return new WaitForSeconds(DisableUpgradeDuration);
        SingletonMonoBehaviour<UIGeneralHUD>.Instance.GeneralUI.SetActive(false);
        SingletonMonoBehaviour<UI_Manager>.Instance.ShowVictory();
    }
}
