/*
 * Runs a timed area bomb. Start scales the core in, spins it over the detonation time with a
 * back-eased tween, and sizes the grid effect and the radius particles to the explosion radius;
 * when the spin ends, the bomb explodes and destroys itself. Explode asks the ECS system to damage
 * enemy ships within the radius and plays a pooled explosion whose colour depends on the mutated
 * flag.
 */
using System.Collections;
using DG.Tweening;
using Unity.Mathematics;
using UnityEngine;

public class TimerBomb : MonoBehaviour
{
    [Header("Default Specs")]
    [SerializeField] private float _timeUntilDetonation = 5;
    [SerializeField] private float _explosionRadius = 15;
    [SerializeField] private int _degreesToRotateUntilDetonation = 360;

    [SerializeField] private DamageInfo _defaultDamage = new DamageInfo(1, true, "Timer Bomb");
    
    [SerializeField] private LayerMask _detectionLayers;
    [SerializeField] private ParticleSystem _radiusVFX;
    [SerializeField] private GameObject _explosionVfxPrefab;
    [SerializeField] private Transform _center;

    [SerializeField] private MeshRenderer _model;
    [SerializeField] private bool _isMutated;

    /// <summary>
    /// Shapes the visuals and timing only if called before Start runs, because Start reads these
    /// fields once; Explode reads the radius at the moment it fires.
    /// </summary>
    public void SetSpecs(float radius, float timeUntilDetonation, bool isMutated)
    {
        _explosionRadius = radius;
        _timeUntilDetonation = timeUntilDetonation;
        _isMutated = isMutated;
    }

    private IEnumerator Start()
    {
        if (_isMutated)
        {
            ChangeToMutatedColors();
        }

        GetComponent<GridColorEffectManager>().Data.Radius = _explosionRadius;
        // The grid effect's inner radius is 90% of the blast radius, which is 13.5 for the default
        // of 15.
        GetComponent<GridColorEffectManager>().Data.MinRadius = _explosionRadius * 0.9f;

        var originalScale = _center.localScale;
        _center.localScale = Vector3.zero;
        _center.DOScale(originalScale, 0.6f).SetEase(Ease.OutSine);

        var rotate = _center.DORotate(Vector3.up * _degreesToRotateUntilDetonation,
                                      _timeUntilDetonation, RotateMode.FastBeyond360)
                            .SetEase(Ease.InBack);

        var shapeModule = _radiusVFX.shape;
        shapeModule.radius = _explosionRadius - 0.5f;

        if (_isMutated)
        {
            // Mutated bombs explode 0.4 s before the spin ends and again when it finishes, so they
            // hit twice.
            yield return new WaitForSeconds(_timeUntilDetonation - 0.4f);
            Explode();
        }

        yield return rotate.WaitForCompletion();

        Explode();

        Destroy(gameObject);
    }

    private void ChangeToMutatedColors()
    {
        GetComponent<GridColorEffectManager>().Data.Color = PlayerShip.Instance.PrimaryMutatedColor;
       
        var mainModule = _radiusVFX.main;
        mainModule.startColor = PlayerShip.Instance.PrimaryMutatedColor;

        Helpers.SetColor(_model, 
                         PlayerShip.Instance.PrimaryMutatedColor, PlayerShip.Instance.EmmissiveMutatedColor);
    }


    private void Explode()
    {
        ECSManager.Instance.ECSManagerSystemRef.DealDamageToAllEnemyShipsInRadius(transform.position, _explosionRadius, 1, true, WeaponId.ExplosiveTrail);

        if (_isMutated)
        {
            // The explosion is scaled to the diameter, which is 30 for a radius of 15.
            PoolingManager.Instance.Play(PoolingManager.PoolId.Explosion_Simple_Green, transform.position, Quaternion.identity, Vector3.one * _explosionRadius * 2);
            return;
        }

        PoolingManager.Instance.Play(PoolingManager.PoolId.Explosion_Simple_Red, transform.position, Quaternion.identity, Vector3.one * _explosionRadius * 2);
    }
}
