/*
 * Brings one part of an enemy ship into play when its owning EnemyShip spawns, then colors its
 * meshes. Start reads the owner's StandStillOnSpawnDuration. When it is positive, the part either
 * rebuilds itself from scattered fragments or scales up in gray and punches, with its collider off
 * the whole time. Otherwise the part activates at once. Each path ends by enabling the collider
 * and setting the owner's IsFullyActivated, and colors go through per-renderer property blocks on
 * _BaseColor and _EmissionColor.
 */
using NaughtyAttributes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GeometrySurvivor_Subship : MonoBehaviour
{
    public EnemyShipId Id;

    public FragmentDebrisEffect[] FragmentsPrefabs;

    public MeshRenderer[] Meshes;

    public bool HasReconstructAnimation;

    public DamageInfo Damage = new DamageInfo(1, true, "enemy");
    public int ExperienceReward = 1;

    [ColorUsage(showAlpha: true, hdr: true)] public Color EmmissiveShipColor = Color.white;
    public Color PrimaryShipColor = Color.white;

    public const float PunchScaleAnimation = 1;
    private void Awake()
    {
        // Needs a parent transform. The id comes out as "ParentName -> ChildName".
        Damage.AttackerId = transform.parent.gameObject.name + " -> " + gameObject.name;
    }
    void Start()
    {
        EnemyShip shipOwnerRef = GetComponentInParent<EnemyShip>();
        if (shipOwnerRef.StandStillOnSpawnDuration > 0)
        {
            if (HasReconstructAnimation)
            {
                StartCoroutine(Reconstructing(shipOwnerRef));
            }
            else
            {
                ApplyColorOnMeshes(Color.gray);

                // The scale is captured before it is zeroed, so the tween grows back to the
                // authored scale.
                Vector3 targetScale = transform.localScale;
                transform.localScale = Vector3.zero;
                GetComponent<Collider>().enabled = false;

                var seq = DOTween.Sequence();

                // Splits the stand-still time: 30% grows from zero with InQuad and 70% punches
                // with vibrato 20 and elasticity 0.5. For example, a duration of 2 gives a 0.6 s
                // grow and a 1.4 s punch, and a PunchScaleAnimation of 1 makes the punch as large
                // as the full scale.
                seq.Append(transform.DOScale(targetScale, shipOwnerRef.StandStillOnSpawnDuration * 0.3f).SetEase(Ease.InQuad));
                seq.Append(transform.DOPunchScale(targetScale * PunchScaleAnimation, shipOwnerRef.StandStillOnSpawnDuration * 0.7f, 20, 0.5f));
                seq.OnComplete(() =>
                {
                    GetComponent<Collider>().enabled = true;
                    ApplyColorOnMeshes();
                    shipOwnerRef.IsFullyActivated = true;
                });
            }            
        }
        else
        {
            GetComponent<Collider>().enabled = true;
            ApplyColorOnMeshes();
            shipOwnerRef.IsFullyActivated = true;
        }
    }

    IEnumerator AnimateColor(float length)
    {
        // Each loop shows gray and then the ship colors for 0.2 s each, and takes 2 off times. So
        // a length of 0.9 gives times 4, which runs two loops and 0.8 s of blinking.
        int times = (int)(length / 0.2f);

        while(times > 0)
        {
            ApplyColorOnMeshes(Color.gray, Color.gray);
            yield return new WaitForSeconds(0.2f);

            ApplyColorOnMeshes();
            yield return new WaitForSeconds(0.2f);

            times -= 2;
        }

    }
    IEnumerator Reconstructing(EnemyShip shipOwnerRef)
    {
        // Only the first prefab is spawned, turned -90 degrees about X.
        GameObject fragments = Instantiate(FragmentsPrefabs[0].gameObject, transform.position, Quaternion.Euler(Vector3.right * -90));

        // The ship colors are set now so Meshes[0] already shows them when it is enabled again.
        // Only Meshes[0] is hidden while the fragments animate.
        ApplyColorOnMeshes();
        GetComponent<Collider>().enabled = false;
        Meshes[0].enabled = false;

        fragments.GetComponent<FragmentDebrisEffect>().enabled = false;
        fragments.GetComponent<FragmentDebrisEffect>().SetPropertyColor(PrimaryShipColor, EmmissiveShipColor);

        // Each fragment is frozen: its collider is off, its body is kinematic and its
        // FragmentDebris script is off. It starts black and fades to grey over 40% of the
        // duration.
        for (int f = 0; f < fragments.transform.childCount; f++)
        {
            fragments.transform.GetChild(f).GetComponent<Collider>().enabled = false;
            fragments.transform.GetChild(f).GetComponent<Rigidbody>().isKinematic = true;
            fragments.transform.GetChild(f).GetComponent<FragmentDebris>().enabled = false;

            Renderer fragmentMeshRef = fragments.transform.GetChild(f).GetComponent<Renderer>();

            Helpers.SetColor(fragmentMeshRef, Color.black, Color.black);
            StartCoroutine(Helpers.ChangingColor(fragmentMeshRef, Color.grey, shipOwnerRef.StandStillOnSpawnDuration * 0.4f));

            Vector3 originalPosition = fragments.transform.GetChild(f).position;

            // Scatter point: the fragment's local direction is turned 90 degrees about Z, scaled
            // by a random 0 to 5 units and added to its resting world position. From there it
            // spins 360 degrees and flies back over the full duration.
            Vector3 randomPosition = Quaternion.AngleAxis(90, Vector3.forward) * fragments.transform.GetChild(f).localPosition.normalized * UnityEngine.Random.value * 5 + originalPosition;
            fragments.transform.GetChild(f).position = randomPosition;

            Ease easeState = Ease.InSine;

            fragments.transform.GetChild(f).DORotate(Vector3.forward * 360, shipOwnerRef.StandStillOnSpawnDuration, RotateMode.FastBeyond360).SetEase(easeState);
            fragments.transform.GetChild(f).DOMove(originalPosition, shipOwnerRef.StandStillOnSpawnDuration, false).SetEase(easeState);
        }

        // The wait lasts as long as the tweens, so the fragments are back in place when the real
        // mesh returns and they are destroyed.
        yield return new WaitForSeconds(shipOwnerRef.StandStillOnSpawnDuration);

        Meshes[0].enabled = true;
        GetComponent<Collider>().enabled = true;

        shipOwnerRef.IsFullyActivated = true;

        Destroy(fragments);
    }
    
    public void ApplyColorOnMeshes()
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetColor("_BaseColor", PrimaryShipColor);
        propertyBlock.SetColor("_EmissionColor", EmmissiveShipColor);
        for (int m = 0; m < Meshes.Length; m++)
        {
            Meshes[m].SetPropertyBlock(propertyBlock);
        }
    }
    public void ApplyColorOnMeshes(Color newColor)
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetColor("_BaseColor", newColor);
        propertyBlock.SetColor("_EmissionColor", newColor);
        for (int m = 0; m < Meshes.Length; m++)
        {
            Meshes[m].SetPropertyBlock(propertyBlock);
        }
    }
    public void ApplyColorOnMeshes(Color diffuse, Color emissive)
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        propertyBlock.SetColor("_BaseColor", diffuse);
        propertyBlock.SetColor("_EmissionColor", emissive);
        for (int m = 0; m < Meshes.Length; m++)
        {
            Meshes[m].SetPropertyBlock(propertyBlock);
        }
    }
}
