/*
 * Singleton that steps through Waves by time. Each frame it may fire the current wave's emergency
 * spawn when few enemies are alive. After every TimeIntervalBetweenWaves it advances the index and
 * starts the next wave's coroutine. Operations poll WaveWithIndexIsRunning to learn when their
 * wave has ended. Once the index passes the last wave, Update only waits for the full run time to
 * elapse, raises the survival event once, and then does nothing more.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using Random = UnityEngine.Random;
using NaughtyAttributes;
using UnityEngine.Events;

public class WaveSpawner : SingletonMonoBehaviour<WaveSpawner>
{
    [System.NonSerialized]
    public List<EnemyShip> AliveEnemyShips = new List<EnemyShip>();
    [System.NonSerialized]
    public List<Entity> AliveEnemyShipsECS = new List<Entity>();

    [HideInInspector]
    public int EnemyIdCounter;

    [HideInInspector]
    public int DeadEnemiesCounter;

    [Header("Enemy Spawning Specs")]
    public float TimeIntervalBetweenWaves = 60;


    private int _aliveEnemyCount;
    /// <summary>
    /// The count comes from the ECS entity list, not from AliveEnemyShips.
    /// </summary>
    public int AliveEnemyCount { get {return AliveEnemyShipsECS.Count; } private set { _aliveEnemyCount = value; } }


    public UnityEvent<int> OnWaveChange;

    public EnemyWave[] Waves;


    [Header("Cached Refs")]
    public GameObject PlayerShip;
    public GameObject ExperiencePrefab;
    public GameObject BombLootPrefab;
    
    public Transform EnemyHolder;
    public Transform EnemyDebrisHolder;

    int _currentWaveIndex;
    float _timePassedSince_MainWave;
    float _timePassedSince_EmergencySpawn;

    bool _playerHasSurvived20Min;

    #region Setters & Getters

    public int GetCurrentWaveIndex()
    {
        return _currentWaveIndex;
    }

    public void SetCurrentWaveIndex(int index)
    {
        _currentWaveIndex = index;
    }

    public bool WaveWithIndexIsRunning(int waveIndex)
    {
        if (waveIndex == _currentWaveIndex)
            return true;
        else
            return false;
    }


    #endregion

    #region Inner Functions

    protected override void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        // The first wave starts here without an OnWaveChange notification.
        StartCoroutine(Waves[_currentWaveIndex].SpawningMainWave());
    }

    void Update()
    {
        if (_playerHasSurvived20Min)
            return;

        if(_currentWaveIndex >= Waves.Length)
        {
            // Total run time is the wave count times the interval; 20 waves at 60 seconds means
            // the event fires 1200 seconds after the recorded start of the game.
            var timeLeft = Waves.Length * (int)TimeIntervalBetweenWaves - (Time.time - GameSpeed.Instance.GameTimeStarted);
            _playerHasSurvived20Min = timeLeft <= 0;

            if (_playerHasSurvived20Min)
                GeometrySurvivorsEvents.Instance.Raise_OnPlayerHasSurvived20Min();

            return;
        }

        HandleEnemySpawning();


    }

    void HandleEnemySpawning()
    {
        // Emergency spawning runs before the main check because MainWaveSpawning may push the
        // index to Waves.Length, which EmergencySpawning would index past. The bounds check in the
        // next Update catches that first.
        EmergencySpawning();
        MainWaveSpawning();
    }

    void MainWaveSpawning()
    {

        if (_timePassedSince_MainWave > TimeIntervalBetweenWaves)
        {
            _timePassedSince_MainWave = 0;
            // The index keeps growing even past the last wave, which is how Update learns that all
            // waves have begun.
            ++_currentWaveIndex;

            if (_currentWaveIndex < Waves.Length)
            {
                StartCoroutine(Waves[_currentWaveIndex].SpawningMainWave());
                OnWaveChange?.Invoke(_currentWaveIndex);
            }
        }

        _timePassedSince_MainWave += Time.deltaTime;
    }

    void EmergencySpawning()
    {
        _timePassedSince_EmergencySpawn += Time.deltaTime;

        // This needs both the cooldown and a low enemy count; the timer resets only when an
        // emergency spawn fires.
        if (_timePassedSince_EmergencySpawn >= Waves[_currentWaveIndex].ActivationInterval_EmergencyOperation
            && AliveEnemyCount < Waves[_currentWaveIndex].MinNumberOfEnemiesInArena)
        {
            Waves[_currentWaveIndex].EmergencySpawningOnLow();
            _timePassedSince_EmergencySpawn = 0;
        }
    }

    protected override void OnDestroy()
    {
        StopAllCoroutines();
        OnWaveChange.RemoveAllListeners();
        base.OnDestroy();
    }


    #endregion

}
