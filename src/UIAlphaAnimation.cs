/*
 * Makes an Image's alpha drift back and forth between random limits. Each time alpha reaches its
 * current lower or upper target, it flips direction and picks a new speed and a new target for the
 * opposite end. Alpha is clamped to 0..1 every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIAlphaAnimation : MonoBehaviour
{
    public float Min_MaxAlpha,
        Max_MaxAlpha;

    private float NextMaxAlpha;

    public float Min_MinAlpha,
        Max_MinAlpha;

    private float NextMinAlpha;
    public float MinSpeed, MaxSpeed;
    private float Speed;


    private bool TowardsZero;
    private float Alpha;
    private Image ImageRef;

    private void Start()
    {
        ImageRef = GetComponent<Image>();

        // Speed and both targets start at 0. For a non-negative start, the first Update therefore
        // moves nothing, meets the upper target at once, picks real values and turns downward.
        Alpha = Random.Range(Min_MinAlpha, Max_MaxAlpha);
        SetAlpha(Alpha);
    }

    private void Update()
    {
        if (TowardsZero)
        {
            Alpha = Alpha - (Time.deltaTime * Speed);

            if (Alpha <= NextMinAlpha)
            {
                Speed = Random.Range(MinSpeed, MaxSpeed);
                NextMaxAlpha = Random.Range(Min_MaxAlpha, Max_MaxAlpha);
                TowardsZero = !TowardsZero;
            }
        }
        else if (!TowardsZero)
        {
            Alpha = Alpha + (Time.deltaTime * Speed);

            if (Alpha >= NextMaxAlpha)
            {
                Speed = Random.Range(MinSpeed, MaxSpeed);
                NextMinAlpha = Random.Range(Min_MinAlpha, Max_MinAlpha);
                TowardsZero = !TowardsZero;
            }
        }

        Alpha = Mathf.Clamp(Alpha, 0, 1);
        SetAlpha(Alpha);
    }

    private void SetAlpha(float alpha)
    {
        Color color = ImageRef.color;
        color.a = alpha;
        ImageRef.color = color;
    }
}
