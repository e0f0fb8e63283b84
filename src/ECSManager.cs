/*
 * Exposes physics collision filters built from inspector category tags and caches three ECS
 * systems from the default world in Start. It also holds coroutines that spawn projectiles and
 * play a position shake. Shake fills two parallel lists, waypoint offsets and per-segment
 * durations, and TestRoutine walks them each frame to lerp TestGameObject along that path while
 * TestGameObject2 runs a DOTween shake with the same settings. The cached system references stay
 * null until Start, so other code such as ECSLootManager depends on it having run.
 */
using DG.Tweening;
using System.Collections;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;

using UnityEngine;

public class ECSManager : SingletonMonoBehaviour<ECSManager>
{
    #region Public Variables

    public PhysicsCategoryTags PlayerShip_BelongsTo;
    public PhysicsCategoryTags PlayerShip_CollidesWith;

    public PhysicsCategoryTags PlayerShipPhased_BelongsTo;
    public PhysicsCategoryTags PlayerShipPhased_CollidesWith;

    public PhysicsCategoryTags AllEnemyShipsCollision_BelongsTo;
    public PhysicsCategoryTags AllEnemyShipsCollision_CollidesWith;

    public GameObject TestGameObject;
    public GameObject TestGameObject2;

    #endregion

    #region Properties

    public ECSManagerSystem ECSManagerSystemRef { get; private set; }
    public ECSFragmentManagerSystem ECSFragmentManagerSystemRef { get; private set; }
    public ECSPhysicsJobs ECSPhysicsJobsRef { get; private set; }

    #region Collision Filters

    /// <summary>
    /// Built anew on each get from the current tag values, so inspector edits take effect on the
    /// next read; only BelongsTo and CollidesWith are set.
    /// </summary>
    public CollisionFilter PlayerShip_CollisionFilter
    {
        get
        {
            return new CollisionFilter()
            {
                BelongsTo = PlayerShip_BelongsTo.Value,
                CollidesWith = PlayerShip_CollidesWith.Value,
            };
        }
    }

    public CollisionFilter PlayerShipPhased_CollisionFilter
    {
        get
        {
            return new CollisionFilter()
            {
                BelongsTo = PlayerShipPhased_BelongsTo.Value,
                CollidesWith = PlayerShipPhased_CollidesWith.Value,
            };
        }
    }

    public CollisionFilter AllEnemyShipsCollisionFilter
    {
        get
        {
            return new CollisionFilter()
            {
                BelongsTo = AllEnemyShipsCollision_BelongsTo.Value,
                CollidesWith = AllEnemyShipsCollision_CollidesWith.Value,
            };
        }
    }

    #endregion

    #endregion

    #region Unity Functions

    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        //Caching
        ECSManagerSystemRef = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ECSManagerSystem>();
        ECSFragmentManagerSystemRef = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ECSFragmentManagerSystem>();
        ECSPhysicsJobsRef = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<ECSPhysicsJobs>();
    }

    IEnumerator TestProjectile()
    {
        // Waits three frames, then keeps spawning auto-aim projectiles at the origin, each facing
        // a random direction in the XZ plane with speed 15 along it.
        yield return null;
        yield return null;
        yield return null;

        while (true)
        {
            Vector3 direction = UnityEngine.Random.onUnitSphere;
            direction.y = 0;
            direction.Normalize();

            Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

            Entity projectile = ECSManagerSystemRef.Spawn(ECSManagerSystemRef.PrefabLibrarySingletonData.AutomAimProjectile, Vector3.zero, rotation);
            ECSManagerSystemRef.SetVelocity(projectile, direction * 15f);

            // WaitForSeconds cannot resume before the next frame, so this spawns at most one
            // projectile per frame.
            yield return new WaitForSeconds(0.005f);
        }
    }

    IEnumerator TestRoutine()
    {
        // Persistent lists are created once and reused every cycle; Clear below empties them
        // before Shake appends.
        NativeList<float> durations = new(1, Allocator.Persistent);
        NativeList<float3> positions = new(1, Allocator.Persistent);

        while (true)
        {
            float totalShakeTime = .75f;

            positions.Clear();
            durations.Clear();

            Shake(Vector3.zero, totalShakeTime, Vector3.one * .3f, 20, 45, false, false, false, ShakeRandomnessMode.Full, ref positions, ref durations);
            TestGameObject2.transform.DOShakePosition(totalShakeTime, .3f, 20, 45, false, false);

            float shakerTimer = 0f;

            while (shakerTimer <= totalShakeTime)
            {
                float elapsedTime = 0f;

                // Segment i runs from positions[i] to positions[i + 1] over durations[i], hence
                // the Length - 1 bound; start times are summed as the loop walks, and t is the
                // fraction of the segment elapsed, e.g. durations of 0.05 and shakerTimer 0.12
                // land in segment 2 with t 0.4.
                for (int i = 0; i < durations.Length - 1; i++)
                {
                    float currentDurationStart = elapsedTime;
                    float currentDurationEnd = elapsedTime + durations[i];

                    if (shakerTimer >= currentDurationStart && shakerTimer < currentDurationEnd)
                    {
                        Vector3 start = positions[i];
                        Vector3 end = positions[i + 1];
                        float t = (shakerTimer - elapsedTime) / durations[i];

                        Vector3 interpolatedPosition = Vector3.Lerp(start, end, t);
                        TestGameObject.transform.position = interpolatedPosition;

                        break;
                    }

                    elapsedTime += durations[i];
                }

                shakerTimer += Time.deltaTime;

                yield return null;
            }

            // Resets to the origin and pauses half a second before the next shake.
            TestGameObject.transform.position = Vector3.zero;

            yield return new WaitForSeconds(.5f);
        }
    }

    static void Shake(Vector3 position, float duration, Vector3 strength, int vibrato, float randomness, bool ignoreZAxis, bool vectorBased, bool fadeOut, ShakeRandomnessMode randomnessMode, ref NativeList<float3> positionsList, ref NativeList<float> durationsList)
    {
        // Vector mode uses the length of strength, otherwise only its x; step count is vibrato
        // times duration, at least 2, e.g. vibrato 20 and 0.75 s give 15 steps.
        float shakerStrength = vectorBased ? strength.magnitude : strength.x;
        int stepCount = (int)(vibrato * duration);

        if (stepCount < 2)
            stepCount = 2;

        // With fadeOut the shake length drops by this amount after each step, e.g. 0.3 over 15
        // steps loses 0.02 per step.
        float intensityMultiplier = shakerStrength / stepCount;
        float totalShakeTime = 0f;

        for(int i = 0; i < stepCount; i++)
        {
            float intensityFactor = (float)(i + 1) / stepCount;
            // With fadeOut raw durations grow linearly with the step index; otherwise all are
            // equal.
            float currentShakeTime = fadeOut ? duration * intensityFactor : duration / stepCount;

            totalShakeTime += currentShakeTime;
            durationsList.Add(currentShakeTime);
        }

        // Rescales durations so they sum to duration: with fadeOut and 2 steps of a 0.75 s shake
        // the raw 0.375 and 0.75 sum to 1.125, and ratio 2/3 turns them into 0.25 and 0.5.
        float ratio = duration / totalShakeTime;

        for (int i = 0; i < stepCount; i++)
            durationsList[i] *= ratio;

        // Each later step turns the angle by about 180 degrees plus jitter, so successive offsets
        // swing to opposite sides; Harmonic jitter lies in [0, randomness], Full in [-randomness,
        // randomness].
        float degrees = UnityEngine.Random.Range(0f, 360f);

        for (int i = 0; i < stepCount; i++)
        {
            float3 target = float3.zero;

            // The last waypoint is left at zero, so the path ends with no offset.
            if (i < stepCount - 1)
            {
                Quaternion randomQuaternion = Quaternion.identity;

                if (randomnessMode == ShakeRandomnessMode.Harmonic)
                {
                    if (i > 0)
                        degrees = (degrees - 180) + UnityEngine.Random.Range(0f, randomness);

                    // This extra rotation about the up axis tilts the XY-plane offset out of that
                    // plane, adding a Z component.
                    if (vectorBased || !ignoreZAxis)
                        randomQuaternion = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, randomness), Vector3.up);
                }
                else
                {
                    if (i > 0)
                        degrees = (degrees - 180) + UnityEngine.Random.Range(-randomness, randomness);

                    if (vectorBased || !ignoreZAxis)
                        randomQuaternion = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), Vector3.up);
                }

                if (vectorBased)
                {
                    Vector3 tShakePosition = randomQuaternion * Vector3FromAngle(degrees, shakerStrength);

                    // Each component comes from the offset clamped to the matching strength
                    // component as a length; the result is rescaled to the current shake length,
                    // and strength is then clamped to that length so later steps shrink with it.
                    tShakePosition.x = Vector3.ClampMagnitude(tShakePosition, strength.x).x;
                    tShakePosition.y = Vector3.ClampMagnitude(tShakePosition, strength.y).y;
                    tShakePosition.z = Vector3.ClampMagnitude(tShakePosition, strength.z).z;

                    target = tShakePosition.normalized * shakerStrength;

                    if (fadeOut)
                        shakerStrength -= intensityMultiplier;

                    strength = Vector3.ClampMagnitude(strength, shakerStrength);
                }
                else
                {
                    // With ignoreZAxis the offset stays in the XY plane.
                    if (ignoreZAxis)
                        target = Vector3FromAngle(degrees, shakerStrength);
                    else
                        target = randomQuaternion * Vector3FromAngle(degrees, shakerStrength);

                    if (fadeOut)
                        shakerStrength -= intensityMultiplier;
                }
            }

            positionsList.Add(target);
        }
    }

    static Vector3 Vector3FromAngle(float degrees, float magnitude)
    {
        // The angle is measured from +X toward +Y, e.g. 90 degrees and magnitude 0.3 give about
        // (0, 0.3, 0).
        float radians = degrees * Mathf.Deg2Rad;

        return new Vector3(magnitude * Mathf.Cos(radians), magnitude * Mathf.Sin(radians), 0);
    }

    #endregion
}
