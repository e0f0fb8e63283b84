/*
 * Base for enemy behaviours hooked into death. OnDeath does nothing by default and DeathAnimation
 * only logs errors, so subclasses override DeathAnimation when HasDeathAnimation is set.
 */
using System.Collections;
using UnityEngine;


public abstract class SpecialProperty : MonoBehaviour
{
    [HideInInspector]
    public bool IgnoreProperty;
    
    [Header("Dying Animation")]
    public bool HasDeathAnimation;

    public virtual void OnDeath()
    { }

    public virtual IEnumerator DeathAnimation()
    {
        Debug.LogError("Check the boolean HasDeathAnimation!");
        Debug.LogError("you just called the empty IEnumerator for playing death animation on enemy that has special properties");
        yield return null;
    }

}
