/*
 * Destroyer sub-ship switches the player's shooting handler to missile aiming, registers itself in
 * the handler's DestroyerRef, turns off evolution, and exposes its auto-aim missile prefab through
 * GetMissilePrefab.
 */
using UnityEngine;


public class Destroyer : PlayerSubShip
{
    [SerializeField] GameObject _autoaimMissilePrefab;

    void Start()
    {
        var shootingHandler =  SingletonMonoBehaviour<PlayerShip>.Instance.GetComponentInChildren<ShootingProjectilesHandler>();
        
        shootingHandler.DestroyerRef = this;
        shootingHandler.SetAimingStyle(ShootingProjectilesHandler.AimingStyle.Missile);
        shootingHandler.CanEvolve = false;
    }

    public GameObject GetMissilePrefab()
    {
        return _autoaimMissilePrefab;
    }
}
