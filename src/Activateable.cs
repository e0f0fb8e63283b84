/*
 * Abstract base for objects that react to ships. A Unity trigger collision records whether a
 * player or an enemy ship touched the object. Update then turns those flags, which nothing here
 * clears, into calls to the virtual hooks on every frame, and subclasses override those hooks.
 * DieWithDelay destroys the object after DyingDelay seconds.
 */
using NaughtyAttributes;
using UnityEngine;

public abstract class Activateable : MonoBehaviour
{
    public AudioClip[] ActivateSfx;
    protected float DyingDelay;

    public bool IsTriggeredByPlayer { get; private set; } = false;
    public bool IsTriggeredByEnemy { get; private set; } = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // The player ship is looked up on the collider or any of its parents, but the enemy only
        // on the collider itself; if both match, the player wins.
        var playerShip = other.GetComponentInParent<PlayerShip>();
        var enemyShip = other.GetComponent<EnemyShip>();
        if (playerShip != null)
        {
            IsTriggeredByPlayer = true;
        }
        else if(enemyShip != null)
        {
            IsTriggeredByEnemy = true;
        }
    }

    protected virtual void Update()
    {
        if (IsTriggeredByPlayer)
        {
            OnPlayerShipActivated();
        }
        if (IsTriggeredByEnemy)
        {
            OnEnemyShipActivated();
        }
    }

    protected virtual void DieWithDelay()
    {
        Destroy(gameObject, DyingDelay);
    }

	public virtual void OnEnemyShipActivated()
    {
        
    }

    public virtual void OnPlayerShipActivated()
    {

    }
}
