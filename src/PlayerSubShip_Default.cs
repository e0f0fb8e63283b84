/*
 * Default sub-ship variant, whose Start and Update are both empty.
 */
using UnityEngine;

public class PlayerSubShip_Default : PlayerSubShip
{
    void Start()
    {
    }

    void Update()
    {

    }
}
