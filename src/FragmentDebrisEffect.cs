/*
 * Drives a shattered-ship effect whose children are rigidbody fragments. For pooled use, Cache
 * runs once to record each child's local pose; each PlayCached then restores the poses, resets
 * velocity and scale, picks fresh fade times, pushes the fragments outward and tints them. Update
 * shrinks each cached fragment after its delay and hands the effect back to FragmentSpawnManager
 * once all of them have shrunk. For one-off use, Play pushes and tints the children directly and
 * destroys the object after five seconds. A baker copies the force settings into an ECS component.
 */
using System.Collections.Generic;
using UnityEngine;

public class FragmentDebrisEffect : MonoBehaviour
{
    /// <summary>
    /// Per-child state recorded by Cache: the local pose restored on each replay, the components
    /// reused on each play, and that fragment's own fade timer and bounds.
    /// </summary>
    private class CachedChildData
    {
        public Vector3 CachedPositions;
        public Quaternion CachedRotations;
        public Rigidbody Rigid;
        public MeshRenderer MeshRenderers;

        public float Timer;
        public float TimeBeginFadeAt;
        public float TimeEndFadeAt;
    }

    public float ExplosionForceMin = 50f;
    public float ExplosionForceMax = 100f;
    public float ExplosionRadius = 2f;

    /// <summary>
    /// Cache appends without clearing, so calling it twice records each child twice.
    /// </summary>
    private List<CachedChildData> ChildrenData = new List<CachedChildData>();
    /// <summary>
    /// Set by the caller before a play. When it names a bomb or explosive-trail weapon, each
    /// fragment gets a second push away from the damage point.
    /// </summary>
    [System.NonSerialized]
    public DamageInfo DamageRef;

    public float MinTimeToStartScaleFade = 2.0f;
    public float MaxTimeToStartScaleFade = 3.0f;
    public float FadeScaleMinLength = 1.0f;
    public float FadeScaleMaxLength = 1.0f;

    /// <summary>
    /// Must run before PlayCached. Each child needs a Rigidbody and a MeshRenderer, because
    /// PlayCached and Update use them directly.
    /// </summary>
    public void Cache()
    {
        for(int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            CachedChildData newData = new CachedChildData();

            newData.CachedPositions = child.transform.localPosition;
            newData.CachedRotations = child.transform.localRotation;
            newData.Rigid = child.GetComponent<Rigidbody>();
            newData.MeshRenderers = child.GetComponent<MeshRenderer>();
            newData.Rigid = child.GetComponent<Rigidbody>();
            ChildrenData.Add(newData);
        }
    }

    public void SetPropertyColor(Color primaryColor, Color emissiveColor)
    {
        // One property block overrides the two color properties on every child renderer without
        // changing the shared material.
        MaterialPropertyBlock MatBlock = new MaterialPropertyBlock();
        MatBlock.SetColor("_BaseColor", primaryColor);
        MatBlock.SetColor("_EmissionColor", emissiveColor);
        for(int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            MeshRenderer meshRend = child.GetComponent<MeshRenderer>();
            meshRend.SetPropertyBlock(MatBlock);
        }
    }

    public void PlayCached(Color primaryColor, Color emissiveColor)
    {
        MaterialPropertyBlock MatBlock = new MaterialPropertyBlock();
        MatBlock.SetColor("_BaseColor", primaryColor);
        MatBlock.SetColor("_EmissionColor", emissiveColor);
        for(int i = 0; i < ChildrenData.Count; ++i)
        {
            CachedChildData data = ChildrenData[i];
            // Restores the pose recorded by Cache, so each replay starts from the intact shape.
            data.Rigid.transform.localPosition = data.CachedPositions;
            data.Rigid.transform.localRotation = data.CachedRotations;
            // A tiny downward velocity replaces whatever motion the fragment kept from its
            // previous play.
            data.Rigid.velocity = new Vector3(0.0f, -0.01f, 0.0f);
            data.Rigid.angularVelocity = new Vector3(0.0f, -0.01f, 0.0f);
            // Scale goes back to 1 because Update shrank it to 0 during the previous play.
            data.Rigid.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            // Each fragment gets its own fade times, for example starting at 2.4 s and lasting 1
            // s, so the fragments vanish at different moments.
            data.TimeBeginFadeAt = Random.Range(MinTimeToStartScaleFade, MaxTimeToStartScaleFade);
            data.TimeEndFadeAt = Random.Range(FadeScaleMinLength, FadeScaleMaxLength);
            data.Timer = 0;
            data.Rigid.MovePosition(data.Rigid.transform.position);
            if (DamageRef != null)
            {
                if (DamageRef.WeaponId == WeaponId.ActivatableBomb || DamageRef.WeaponId == WeaponId.ExplosiveTrail)
                {
                    // The extra push comes from the damage origin, with a radius 1.5 times the
                    // damage radius; a damage radius of 4 gives 6.
                    data.Rigid.AddExplosionForce(Random.Range(ExplosionForceMin, ExplosionForceMax), DamageRef.DamageFromPosition, DamageRef.DamageRadius * 1.5f);
                }
            }
            // Every fragment also gets a push of random strength from the effect's own centre,
            // reaching as far as ExplosionRadius.
            data.Rigid.AddExplosionForce(Random.Range(ExplosionForceMin, ExplosionForceMax), transform.position, ExplosionRadius);

            data.MeshRenderers.SetPropertyBlock(MatBlock);
        }
    }

    private void Update()
    {
        // Counts the fragments whose progress has reached 1. The count is rebuilt every frame from
        // the timers, not carried over.
        int CountFragmentsComplete = 0;
        for (int i = 0; i < ChildrenData.Count; ++i) 
        {
            CachedChildData data = ChildrenData[i];
            data.Timer += Time.deltaTime;
            if (data.Timer >= data.TimeBeginFadeAt)
            {
                float Progress = data.Timer - data.TimeBeginFadeAt;
                // Progress is the elapsed fade time divided by the fade length. With the fade
                // beginning at 2 s and lasting 1 s, a timer of 2.25 s gives 0.25, and the scale
                // becomes 0.75.
                Progress /= data.TimeEndFadeAt;
                Progress = Mathf.Clamp(Progress, 0.0f, 1.0f);

                float Value = Mathf.Lerp(1.0f, 0.0f, Progress);
                data.Rigid.transform.localScale = new Vector3(Value, Value, Value);

                if (Progress >= 1.0f)
                {
                    CountFragmentsComplete += 1;
                }
            }
        }

        // Only a cached effect goes back to the pool; one played with Play has no cached children
        // and destroys itself.
        if(ChildrenData.Count > 0 && CountFragmentsComplete >= ChildrenData.Count)
        {
            SingletonMonoBehaviour<FragmentSpawnManager>.Instance.Free(this);
        }
    }
    /// <summary>
    /// Uses the children as they are, with no cache and no pose reset, so each object can play only
    /// once; it is destroyed five seconds later.
    /// </summary>
    public void Play(Color primaryColor, Color emissiveColor)
    {
        MaterialPropertyBlock MatBlock = new MaterialPropertyBlock();
        MatBlock.SetColor("_BaseColor", primaryColor);
        MatBlock.SetColor("_EmissionColor", emissiveColor);
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);
            Rigidbody rb = child.GetComponent<Rigidbody>();

            if (DamageRef != null)
            {
                if (DamageRef.WeaponId == WeaponId.ActivatableBomb || DamageRef.WeaponId == WeaponId.ExplosiveTrail)
                {
                    rb.AddExplosionForce(Random.Range(ExplosionForceMin, ExplosionForceMax), DamageRef.DamageFromPosition, DamageRef.DamageRadius * 1.5f);
                }
            }
            rb.AddExplosionForce(Random.Range(ExplosionForceMin, ExplosionForceMax), transform.position, ExplosionRadius);
            MeshRenderer meshRend = child.GetComponent<MeshRenderer>();
            meshRend.SetPropertyBlock(MatBlock);
        }

        Destroy(gameObject, 5.0f);
    }
}
/// <summary>
/// Bakes the three explosion force settings of a FragmentDebrisEffect into an ECS component on its
/// entity, requesting no transform usage.
/// </summary>
public class ECSFragmentDebrisEffect : Unity.Entities.Baker<FragmentDebrisEffect>
{
    public override void Bake(FragmentDebrisEffect authoring)
    {
        var entity = GetEntity(Unity.Entities.TransformUsageFlags.None);
        var data = new ECSFragmentDebrisEffectComponentData() {
            ExplosionForceMin = authoring.ExplosionForceMin,
            ExplosionForceMax = authoring.ExplosionForceMax,
            ExplosionRadius = authoring.ExplosionRadius
        };
        AddComponent(entity, data);
    }
}
