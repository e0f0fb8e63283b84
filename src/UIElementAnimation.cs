/*
 * Scales its own transform toward a hover target: the pointer enter and exit callbacks choose
 * TargetScaleUp or TargetScaleDown, and Update eases the current scale toward that target every
 * frame, keeping z at 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIElementAnimation : MonoBehaviour
{
    public RectTransform TargetRef;
    public float TargetScaleUp = 1.05f;
    public float TargetScaleDown = 1.0f;

    private float TargetScale = 1.0f;
    private float TargetScaleNext = 1.0f;
    public const float LerpSpeed = 20.0f;

    // Start is called before the first frame update
    void Start()
    {
        TargetScaleNext = TargetScaleDown;
        TargetScale = TargetScaleDown;
    }

    // Update is called once per frame
    void Update()
    {
        // SmoothStep with t = deltaTime * 20: at 60 fps t is about 0.33, which closes roughly 26%
        // of the remaining gap each frame.
        TargetScale = Mathf.SmoothStep(TargetScale, TargetScaleNext, Time.deltaTime * LerpSpeed);
        transform.localScale = new Vector3(TargetScale, TargetScale, 1.0f);
    }

    public void PointerEnter_ScaleUp()
    {        
        TargetScaleNext = TargetScaleUp;
    }

    public void PointerExit_ScaleDown()
    {        
        TargetScaleNext = TargetScaleDown;
    }
}
