/*
 * Drifter sub-ship replaces the player ship's movement tuning with its own serialized values and
 * enables drifting. One frame later it grants the Phasing and BlastShield upgrades, taking them
 * from the UI manager's full upgrade list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Drifter : PlayerSubShip
{
    [SerializeField] float _driftRotSpeed;
    [SerializeField] float _acceleration;
    [SerializeField] float _speed;
    [SerializeField] float _orientationSpeed;
    [SerializeField] float _maxOrientation_Z;
    [SerializeField] float _maxOrientation_X;

    IEnumerator Start()
    {
        SingletonMonoBehaviour<PlayerShip>.Instance.DriftRotSpeed = _driftRotSpeed;
        SingletonMonoBehaviour<PlayerShip>.Instance.AccelerationSpeed = _acceleration;
        SingletonMonoBehaviour<PlayerShip>.Instance.MovementSpeed = _speed;
        SingletonMonoBehaviour<PlayerShip>.Instance.OrientationSpeed = _orientationSpeed;
        SingletonMonoBehaviour<PlayerShip>.Instance.MaxAngleOnXAxis = _maxOrientation_X;
        SingletonMonoBehaviour<PlayerShip>.Instance.MaxAngleOnZAxis = _maxOrientation_Z;
        SingletonMonoBehaviour<PlayerShip>.Instance.CanDrift = true;
        
        yield return null;
        // AllUpgrades is read only after the one-frame wait. Every entry whose ID is Phasing or
        // BlastShield is passed to AddNewUpgrade, so a list that holds either ID twice adds it
        // twice.
        ShipUpgrades[] upgs = SingletonMonoBehaviour<UI_Manager>.Instance.AllUpgrades;
        for (int i = 0; i < upgs.Length; i++)
        {
            if (upgs[i].ID == IdUpgrade.Phasing ||
                upgs[i].ID == IdUpgrade.BlastShield)
                SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>().AddNewUpgrade(upgs[i]);
        }
    }
}
