/*
 * Central publish point for gameplay events. Each event is a public list of callbacks that
 * subscribers add to and remove from directly, and each Raise_ method calls that list's entries
 * synchronously, in list order, with the arguments it was given.
 */
using System.Collections.Generic;
using UnityEngine;

public class GeometrySurvivorsEvents : SingletonMonoBehaviour<GeometrySurvivorsEvents>
{
    public List<System.Action<GameObject, DamageInfo>> OnLootDropped = new List<System.Action<GameObject, DamageInfo>>();

    public List<System.Action<Loot>> OnLootPickedUp = new List<System.Action<Loot>>();

    public List<System.Action> OnSessionEnded = new List<System.Action>();

    public List<System.Action<DamageInfo>> OnPlayerGotHit = new List<System.Action<DamageInfo>>();

    public List<System.Action> OnPlayerWasDamaged = new List<System.Action>();

    public List<System.Action<float>> OnUIStartAppearing = new List<System.Action<float>>();

    public List<System.Action<float>> OnGameSessionResuming = new List<System.Action<float>>();

    public List<System.Action> OnPlayerHasSurvivedFor20Min = new List<System.Action>();

    public List<System.Action<EnemyShip>> OnEnemyDied = new List<System.Action<EnemyShip>>();

    /// <summary>
    /// Count is read on every pass, so a callback added during a raise is also called in it.
    /// Removing an entry at or before the current index shifts the list and skips the next
    /// callback, and a null entry or a thrown exception stops the remaining callbacks.
    /// </summary>
    public void Raise_OnLootPickedUp(Loot item)
    {
        for(int i = 0; i < OnLootPickedUp.Count; i++)
        {
            OnLootPickedUp[i](item);
        }
    }

    public void Raise_OnLootDropped(GameObject loot, DamageInfo attacker)
    {
        for (int i = 0; i < OnLootDropped.Count; i++)
        {
            OnLootDropped[i](loot, attacker);
        }
    }

    public void Raise_OnSessionEnded()
    {
        for (int i = 0; i < OnSessionEnded.Count; i++)
        {
            OnSessionEnded[i]();
        }
    }

    /// <summary>
    /// This one carries a DamageInfo, while OnPlayerWasDamaged is raised separately with no
    /// arguments, so subscribers needing hit details must use this list.
    /// </summary>
    public void Raise_OnPlayerGotHit(DamageInfo dmgInfo)
    {
        for (int i = 0; i < OnPlayerGotHit.Count; i++)
        {
            OnPlayerGotHit[i](dmgInfo);
        }
    }

    public void Raise_OnPlayerWasDamaged()
    {
        for (int i = 0; i < OnPlayerWasDamaged.Count; i++)
        {
            OnPlayerWasDamaged[i]();
        }
    }

    public void Raise_OnUIStartAppearing(float fadeDuration)
    {
        for (int i = 0; i < OnUIStartAppearing.Count; i++)
        {
            OnUIStartAppearing[i](fadeDuration);
        }
    }

    public void Raise_OnGameSessionResuming(float fadeDuration)
    {
        for (int i = 0; i < OnGameSessionResuming.Count; i++)
        {
            OnGameSessionResuming[i](fadeDuration);
        }
    }

    /// <summary>
    /// The method name omits the For that appears in the OnPlayerHasSurvivedFor20Min list it
    /// raises.
    /// </summary>
    public void Raise_OnPlayerHasSurvived20Min()
    {
        for (int i = 0; i < OnPlayerHasSurvivedFor20Min.Count; i++)
        {
            OnPlayerHasSurvivedFor20Min[i]();
        }
    }

    public void Raise_OnEnemyDied(EnemyShip enemy)
    {
        for (int i = 0; i < OnEnemyDied.Count; i++)
        {
            OnEnemyDied[i](enemy);
        }
    }
}
