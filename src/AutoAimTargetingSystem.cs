/*
 * Tracks entities inside a detection sphere and hands out one untargeted entity at a time as an
 * aim target. Start creates a collision entity and subscribes to its bridge's enter and exit
 * events, which add and remove Target entries in PossibleTargets. LateUpdate keeps that entity at
 * this object's transform. GetAvailableTarget asks SearchForTarget for the closest or farthest
 * live, untargeted entry and flags it as targeted. A coroutine then clears the flag after a delay
 * that depends on the mode, so other callers skip that entry in the meantime.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

[System.Serializable]
public class Target
{
    public string name = "noName";
    public HealthSystem HealthRef;

    //ECS only!
    public Entity EntityRef;
    public EntityManager CachedEntityManagerRef;
    public bool IsTargeted;

    public Target()
    {

    }
    public Target(string name, HealthSystem targetHealth, bool alreadyTargeted)
    {
        this.name = name;
        HealthRef = targetHealth;
        IsTargeted = alreadyTargeted;
    }
    public Target(string name, Entity targetEntity, bool alreadyTargeted)
    {
        this.name = name;
        EntityRef = targetEntity;
        IsTargeted = alreadyTargeted;
    }
    /// <summary>
    /// Reads the world position through the cached EntityManager, so CachedEntityManagerRef must be
    /// set first. OnEnemiesEnterRange sets it; a Target built through a constructor alone does not
    /// have it.
    /// </summary>
    public Vector3 GetTargetPosition()
    {
        return CachedEntityManagerRef.GetComponentData<LocalToWorld>(EntityRef).Position;
    }
}

public class AutoAimTargetingSystem : MonoBehaviour
{
    [SerializeField] LayerMask _detectionLayers;

    [Header("Aiming Specs")]
    [SerializeField] float _detectionRadius = 15f;
    [SerializeField] float _closestTargetingDuration = 0.8f;
    [SerializeField] float _farthestTargetingDuration = 4f;

    [Header("Cached Refs")]
    [SerializeField] GameObject _radiusVisualizer;

    ECSManualEntity ManualEntityRef;


    [Header("Possible Targets")]
    public List<Target> PossibleTargets = new List<Target>();

    // Start is called before the first frame update
    void Start()
    {
        // The scale is the diameter, so a radius of 15 gives a scale of 30 on each axis.
        _radiusVisualizer.transform.localScale = Vector3.one * _detectionRadius * 2f;

        ManualEntityRef = new ECSManualEntity(SingletonMonoBehaviour<ECSManager>.Instance.ECSManagerSystemRef.PrefabLibrarySingletonData.AutoAimCollisionSphere);

        TriggerCollisionBridge BridgeRef = ManualEntityRef.Bind(gameObject);
        BridgeRef.OnTriggerEnter += OnEnemiesEnterRange;
        BridgeRef.OnTriggerExit += OnEnemiesExitRange;
    }


    private void LateUpdate()
    {
        // LateUpdate runs after Update, so the entity picks up any position change made to this
        // object earlier in the frame.
        ManualEntityRef.SetTransformToEntity(transform);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnemiesEnterRange(Entity entity)
    {
        // Each enter adds a new entry without checking for an existing one, so one entity can
        // appear more than once. The exit loop removes every copy.
        Target possibleTarget = new Target(string.Empty, entity, false);
        possibleTarget.CachedEntityManagerRef = ManualEntityRef.CachedEntityManager;

        PossibleTargets.Add(possibleTarget);
    }

    void OnEnemiesExitRange(Entity entity)
    {
        // A null entity only logs a warning; the removal loop below still runs.
        if(entity == Entity.Null)
        {
            Debug.LogWarning("the exit trigger entity is null!!!");
        }
        //Remove them...
        for (int i = 0; i < PossibleTargets.Count; i++)
        {
            if (PossibleTargets[i].EntityRef == entity)
            {
                PossibleTargets.RemoveAt(i);
                // Steps back after removing, so the element that shifted into slot i is checked
                // too.
                i--;
            }

        }
    }


    public Target GetAvailableTarget(bool searchForClosest = true, bool targetEnemiesOnly = false)
    {
        if (PossibleTargets.Count == 0)
        {
            return null;
        }

        // Null here means every entry is already targeted or its entity no longer exists.
        Target result = SearchForTarget(searchForClosest);
        if (result == null)
        {
            return null;
        }

        result.IsTargeted = true;
        // With the default values, a closest pick is held for 0.8 seconds and a farthest pick for
        // 4 seconds before it can be chosen again.
        if (searchForClosest)
        {
            StartCoroutine(ResetTargetAvailabilityAfterTime(result, _closestTargetingDuration));
        }
        else
        {
            StartCoroutine(ResetTargetAvailabilityAfterTime(result, _farthestTargetingDuration));
        }

        return result;
    }

    IEnumerator ResetTargetAvailabilityAfterTime(Target target, float targetingDuration)
    {
        yield return new WaitForSeconds(targetingDuration);
        if (target != null)
        {
            target.IsTargeted = false;
        }
    }

    Target SearchForTarget(bool returnClosest = true)
    {
        Target result = null;
        Vector3 resultPosCache = Vector3.zero;

        for (int i = 0; i < PossibleTargets.Count; i++)
        {
              // An entry whose entity no longer exists is skipped here but not removed from the
              // list.
              if (ManualEntityRef.EnemyShipExists(PossibleTargets[i].EntityRef))
            {
                // The first untargeted live entry seeds the comparison. Later entries replace it
                // only if they are nearer, or farther, and untargeted.
                if(result == null)
                {
                    if (PossibleTargets[i].IsTargeted == false)
                    {
                        result = PossibleTargets[i];
                        var enemyPos = ManualEntityRef.CachedEntityManager.GetComponentData<LocalToWorld>(PossibleTargets[i].EntityRef);
                        resultPosCache = enemyPos.Position;
                    }
                        
                }
                else
                {

                    var enemyPos = ManualEntityRef.CachedEntityManager.GetComponentData<LocalToWorld>(PossibleTargets[i].EntityRef);
                    if (returnClosest == true)
                    {
                        // Strict less-than keeps the earlier entry on a tie. The farthest branch
                        // uses >=, so a later entry at the same distance wins there.
                        bool isCloser = Vector3.Distance(enemyPos.Position, transform.position) < Vector3.Distance(resultPosCache, transform.position);
                        bool notTargeted = PossibleTargets[i].IsTargeted == false;
                        if (isCloser && notTargeted)
                        {
                            result = PossibleTargets[i];
                            resultPosCache = enemyPos.Position;
                        }
                    }
                    else
                    {
                        bool isFarther = Vector3.Distance(enemyPos.Position, transform.position) >= Vector3.Distance(resultPosCache, transform.position);
                        bool notTargeted = PossibleTargets[i].IsTargeted == false;
                        if (isFarther && notTargeted)
                        {
                            result = PossibleTargets[i];
                            resultPosCache = enemyPos.Position;
                        }
                    }
                }
            }
        }

        return result;
    }

}
