/*
 * Wonder sub-ship raises the player's maximum weapon count by one when it starts.
 */
using UnityEngine;

public class Wonder : PlayerSubShip
{
    PlayerUpgradesHandler _upgradeHandler;
   
    void Start()
    {
        _upgradeHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        _upgradeHandler.MaxNumberOfWeapons++;
    }
}
