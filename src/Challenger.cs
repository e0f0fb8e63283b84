/*
 * Sub-ship variant that adds nothing to the player ship, since its Start is empty.
 */
using UnityEngine;


public class Challenger : PlayerSubShip
{ 
    void Start()
    {
    }
}
