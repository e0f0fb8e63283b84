/*
 * Exposes delegates that other code can assign, reporting trigger and collision enter and exit
 * events by Entity.
 */
using Unity.Entities;
using UnityEngine;

public class TriggerCollisionBridge : MonoBehaviour
{
    public System.Action<Entity> OnTriggerEnter;
    public System.Action<Entity> OnTriggerExit;

    public System.Action<Entity> OnCollisionEnter;
    public System.Action<Entity> OnCollisionExit;
}
