/*
 * Schedules mutation pickups across a window of time alive and spawns them in the arena. The
 * window is split into equal sections, one per mutation, and a random time is drawn inside each
 * section. Update consumes these times in order as the HUD's time alive passes them. A time leads
 * to a spawn only while unmutated weapon upgrades outnumber the mutations still on the field, and
 * RemovePickedMutation must be called on pickup to free that slot. OnValidate previews a fixed
 * custom count in the editor; otherwise Start draws the count at random.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class MutationSpawner : SingletonMonoBehaviour<MutationSpawner>
{
    /// <summary>
    /// Holds minute and second pairs that mirror _spawnTimestampsInSec for reading in the
    /// inspector. Only the seconds list drives spawning, and it empties as its times pass.
    /// </summary>
    [SerializeField] List<Vector2Int> _spawnTimestamps =  new List<Vector2Int>();
    [SerializeField] List<float> _spawnTimestampsInSec = new List<float>();
    [SerializeField] bool _enableCustomNumberOfMutationsForThisRun;
    [SerializeField][ShowIf(nameof(_enableCustomNumberOfMutationsForThisRun))] int _currentRunMutationsCount;
    [SerializeField] int _maxNumberOfMutations;
    [SerializeField] int _minNumberOfMutations;
    [SerializeField] Vector2Int _startTimestamp;
    [SerializeField] Vector2Int _endTimestamp;
    /// <summary>
    /// The margin is trimmed from both ends of each section, so consecutive spawn times are at
    /// least twice this value apart.
    /// </summary>
    [SerializeField] float _marginOfEachSpawnSectionInSec;
    
    [Header("Spawning")]
    [SerializeField] GameObject _mutationPrefab;
    [SerializeField] List<GameObject> _unpickedMutations =  new List<GameObject>();
    const float ACCEPTABLE_DIST_FROM_BOARDERS = 17f;
    const float ACCEPTABLE_DIST_FROM_OTHER_MUTATIONS = 23f;
    const float DISTANCE_FROM_PLAYER = 24f;
    
    [Header("For Debugging")]
    [SerializeField] float _startTime;
    [SerializeField] float _endTime;
    [SerializeField] float _spawnSectionDuration;
    
    PlayerUpgradesHandler _upgradesHandler;
    int _spawnCount;

    /// <summary>
    /// With the custom count enabled, this rejects counts outside the min to max range before
    /// building timestamps. With it disabled, it clears the preview so that Start can draw a count
    /// at runtime.
    /// </summary>
    void OnValidate()
    {
        _startTime = ConvertTimestampToSeconds(_startTimestamp);
        _endTime = ConvertTimestampToSeconds(_endTimestamp);
        if(_startTime > _endTime)
            Debug.LogError("We are counting based on time alive! Start timestamp must be lower than end timestamp");

        if (_enableCustomNumberOfMutationsForThisRun)
        {
            if(_currentRunMutationsCount > _maxNumberOfMutations  || _currentRunMutationsCount < _minNumberOfMutations)
            {
                Debug.LogError("Counter of Mutations to spawn for currert run should be higher than minNumberOfMutations and lower than maxNumberOfMutations");
                return;
            }
            
            CalculateSpawnSectionDuration();
            CalculateTimeStamps();
        }
        else
        {
            _spawnSectionDuration= 0;
            _currentRunMutationsCount = 0;
            _spawnTimestamps.Clear();
            _spawnTimestampsInSec.Clear();
        }
    }

    void Start()
    {
        _upgradesHandler = SingletonMonoBehaviour<PlayerShip>.Instance.GetComponent<PlayerUpgradesHandler>();
        if (!_enableCustomNumberOfMutationsForThisRun)
        {
            _startTime = ConvertTimestampToSeconds(_startTimestamp);
            _endTime = ConvertTimestampToSeconds(_endTimestamp);
            
            // Integer Random.Range excludes its upper bound, so the +1 makes _maxNumberOfMutations
            // a possible result.
            _currentRunMutationsCount = Random.Range(_minNumberOfMutations, _maxNumberOfMutations + 1);
            CalculateSpawnSectionDuration();
            CalculateTimeStamps();
        }
    }
    
    public void RemovePickedMutation(Mutation loot)
    {
        _unpickedMutations.Remove(loot.gameObject);
    }

    void CalculateTimeStamps()
    {
        _spawnTimestamps.Clear();
        _spawnTimestampsInSec.Clear();
        // Example: a window of 60 to 360 s, 3 mutations and a 10 s margin give 100 s sections.
        // Spawn times are then drawn from 70 to 150, 170 to 250 and 270 to 350 s, already in
        // ascending order for Update.
        for (int i = 0; i < _currentRunMutationsCount; i++)
        {
            float start = _startTime + _spawnSectionDuration * i + _marginOfEachSpawnSectionInSec;
            float end = _startTime + _spawnSectionDuration * (i + 1) - _marginOfEachSpawnSectionInSec;
            float spawnTime = Random.Range(start, end);
            
            _spawnTimestampsInSec.Add(spawnTime);
            _spawnTimestamps.Add(ConvertSecondsToTimeStamp(spawnTime));
        }
    }

    void CalculateSpawnSectionDuration()
    {
        float surviveDuration = _endTime - _startTime;
        // A count of zero divides by zero here, but CalculateTimeStamps then adds no times, so
        // nothing spawns.
        _spawnSectionDuration = surviveDuration / _currentRunMutationsCount;
    }
    
    Vector2Int ConvertSecondsToTimeStamp(float time)
    {
        int min = Mathf.FloorToInt(time / 60);
        // 150.6 s becomes (2, 31), because the seconds are rounded rather than floored.
        int sec = Mathf.RoundToInt(time % 60);
        return new Vector2Int(min, sec);
    }
    
    float ConvertTimestampToSeconds(Vector2 timestamp)
    {
        return timestamp.x * 60 + timestamp.y;
    }
    
    void Update()
    { 
        if(_spawnTimestampsInSec.Count != 0 
           && SingletonMonoBehaviour<UIGeneralHUD>.Instance.GetTimeAlive() >= _spawnTimestampsInSec[0])
        {
            // The time is consumed even when no spawn follows, so a skipped slot is not retried.
            // At most one time is consumed per frame.
            _spawnTimestampsInSec.RemoveAt(0);
            // This keeps at most one uncollected mutation per weapon upgrade that is still
            // unmutated.
            if (NumberOfUnmutatedWeapons() > _unpickedMutations.Count)
                SpawnMutation();
        }
    }

    int NumberOfUnmutatedWeapons()
    {
        int counter = 0;
        foreach (ShipUpgrades upgrade in _upgradesHandler.CurrentShipUpgrades)
        {
            if (upgrade.UpgType == TypeUpgrade.Weapon
                && !upgrade.IsMutated)
                counter++;
        }
        return counter;
    }

    void SpawnMutation()
    {
        // The first candidate position is taken around the player. If it lands within
        // ACCEPTABLE_DIST_FROM_OTHER_MUTATIONS of an uncollected mutation, new candidates are
        // drawn across the whole arena until one is clear of all of them.
        Vector3 mutationSpawnPos = Helpers.GetRandomPosInsideArenaAroundPos(SingletonMonoBehaviour<PlayerShip>.Instance.transform.position, DISTANCE_FROM_PLAYER, ACCEPTABLE_DIST_FROM_BOARDERS);
        if(_unpickedMutations.Count != 0)
            while (IsTooCloseToOtherMutations(mutationSpawnPos))
                mutationSpawnPos = GetAwayFromPlayerPosition(DISTANCE_FROM_PLAYER, ACCEPTABLE_DIST_FROM_BOARDERS);

        GameObject newMutation = Instantiate(_mutationPrefab, mutationSpawnPos, Quaternion.identity);
        newMutation.transform.SetParent(SingletonMonoBehaviour<LootManager>.Instance.LootHolder);
        newMutation.name += " " + _spawnCount.ToString();
        _spawnCount++;
        _unpickedMutations.Add(newMutation);
    }

    bool IsTooCloseToOtherMutations(Vector3 pos)
    {
        bool result = false;
        for (int i = 0; i < _unpickedMutations.Count; i++)
        {
            if(Vector3.Distance(_unpickedMutations[i].transform.position, pos) < ACCEPTABLE_DIST_FROM_OTHER_MUTATIONS)
               result = true;
        }
        return result;
    }
    
    Vector3 GetAwayFromPlayerPosition(float minimumAwaySpawnDistanceFromPlayer, float acceptableDistanceFromBoarders)
    {
        var playerPos = SingletonMonoBehaviour<WaveSpawner>.Instance.PlayerShip.transform.position;
        float randomX = 0;
        float randomZ = 0;
        Vector3 awaySpawnPos;
        // Points are drawn uniformly over the arena rectangle, centred on the origin and inset by
        // the border distance, with WorldSize.y mapped to world Z. Drawing repeats until the point
        // is strictly farther than the minimum distance from the player.
        do
        {
            randomX = Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x * 0.5f + acceptableDistanceFromBoarders, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.x * 0.5f - acceptableDistanceFromBoarders);
            randomZ = Random.Range(-SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y * 0.5f + acceptableDistanceFromBoarders, SingletonMonoBehaviour<GridSurvivors_BackgroundGrid>.Instance.WorldSize.y * 0.5f - acceptableDistanceFromBoarders);
            awaySpawnPos = new Vector3(randomX, 0f, randomZ);
        }
        while (Vector3.Distance(awaySpawnPos, playerPos) <= minimumAwaySpawnDistanceFromPlayer);
        return awaySpawnPos;
    }
}
