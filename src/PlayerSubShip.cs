/*
 * Base class for sub-ship variants, holding their icon, type ID and model renderers.
 */
using UnityEngine;

public abstract class PlayerSubShip : MonoBehaviour
{
    public Sprite Icon;
    public SubShipType ID;
    public Renderer[] Models;
}
