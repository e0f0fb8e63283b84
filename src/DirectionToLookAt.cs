/*
 * Chooses whether something looks at the player ship or at a custom target.
 */
using Unity.Entities;
using UnityEngine;

public enum DirectionToLookAt
{
    playerShip,
    customTarget,
}
