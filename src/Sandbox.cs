/*
 * Sandbox sub-ship regenerates health after damage. Each player-damaged event starts a
 * regeneration loop unless one is already running. The loop restores health once every
 * RegeneratingHealthDuration seconds until current health reaches the maximum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class Sandbox : PlayerSubShip
{
    PlayerHealth _healthref;
    public float RegeneratingHealthDuration = 30;
    bool _regenIsRunning = false;

    void Start()
    {
        _healthref = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerHealth>();
        SingletonMonoBehaviour<GeometrySurvivorsEvents>.Instance.OnPlayerWasDamaged.Add(StartHealthRegen);
    }

    public void StartHealthRegen()
    {
        if(!_regenIsRunning) StartCoroutine(RegeneratingHealth());
    }

    IEnumerator RegeneratingHealth()
    {
        _regenIsRunning = true;
        yield return new WaitForSeconds(RegeneratingHealthDuration);
        _healthref.IncreaseHealth(false);
        
        // The loop starts itself again while health is below maximum, so _regenIsRunning stays
        // true throughout.
        if(_healthref.CurrentHealth < _healthref.MaxHealth)
            StartCoroutine(RegeneratingHealth());
        else
            _regenIsRunning = false;
    }
}
