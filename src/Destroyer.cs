using UnityEngine;


public class Destroyer : PlayerSubShip
{
    [SerializeField] GameObject _autoaimMissilePrefab;

    /// <summary>
    /// Switches the shared shooting handler to missile aiming and turns off weapon evolution for
    /// this ship.
    /// </summary>
    void Start()
    {
        var subShipSelector =  SingletonMonoBehaviour<PlayerShip>.Instance.GetComponentInChildren<ShootingProjectilesHandler>();
        
        subShipSelector.DestroyerRef = this;
        subShipSelector.SetAimingStyle(ShootingProjectilesHandler.AimingStyle.Missile);
        subShipSelector.CanEvolve = false;
    }

    public GameObject GetMissilePrefab()
    {
        return _autoaimMissilePrefab;
    }
}
