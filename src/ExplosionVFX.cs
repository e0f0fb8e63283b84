/*
 * Plays a two-stage explosion each time the object is enabled. The model grows from nothing to the
 * object's scale at that moment, then the fresnel power rises while it stays shown, and the
 * renderer is hidden at the end.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class ExplosionVFX : MonoBehaviour
{
    [SerializeField] Transform _model;
    [SerializeField]
    Renderer _rend;
    Vector3 _targetScale;
    Vector3 _defaultParentScale = new Vector3(1, SCALE_Y, 1);

    const float SCALE_Y = 0.2f;
    const float DURATION = 0.37f;
    /// <summary>
    /// Half of DURATION, or 0.185 seconds. Both stages wait this long, so the whole effect lasts
    /// 0.37 seconds.
    /// </summary>
    YieldInstruction delayBetweenExplosionStages = new WaitForSeconds(DURATION * 0.5f);


    void OnEnable()
    {
        StartCoroutine(Explode());
    }

    IEnumerator Explode()
    {
        // The target is whatever local scale the object has when enabled, read before the parent
        // is squashed to (1, 0.2, 1).
        _targetScale = transform.localScale;
        transform.localScale = _defaultParentScale;
        _rend.material.SetFloat("_Frenel_Power", 1f);
        _rend.enabled = true;
        _model.localScale = Vector3.zero;
        _model.DOScale(_targetScale, DURATION * 0.5f).SetEase(Ease.InCubic);
        yield return delayBetweenExplosionStages;

        _rend.material.DOFloat(20f, "_Frenel_Power", DURATION * 0.5f).SetEase(Ease.InCubic);

        yield return delayBetweenExplosionStages;

        _rend.enabled = false;
    }
}
