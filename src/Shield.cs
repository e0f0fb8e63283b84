/*
 * Grows the object from zero to _size, holds it, shrinks it back and destroys it. With _lifespan 5
 * and _scalingTime 1, it grows over 0 to 1 s, starts shrinking at 3 s and is destroyed at 4 s.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Shield : MonoBehaviour
{
    [SerializeField] private float _lifespan;
    [SerializeField] private float _size;
    [SerializeField] private float _scalingTime = 1;

    IEnumerator Start()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(_size, _scalingTime).SetEase(Ease.InOutSine);

        yield return new WaitForSeconds(_lifespan - _scalingTime * 2);

        transform.DOScale(0, _scalingTime).SetEase(Ease.InOutSine);

        yield return new WaitForSeconds(_scalingTime);
        Destroy(gameObject);
    }
}
