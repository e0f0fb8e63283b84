/*
 * An options row that steps a UI Slider by _step with left and right input and reports the
 * slider's value through Confirm.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIOptions_Slider : UIHorizontalOptions
{
    public float _step = 0.1f;
    public float _stepMax = 1.0f;
    [SerializeField]
    private Slider _slider;

    public Action<float> Confirm { get; set; }

    public void SetSlider(float value)
    {
        _slider.value = value;
    }

    public override void Move_Left()
    {
        _slider.value -= _step;
        if (_slider.value < 0.0f)
        {
            _slider.value = 0.0f;
        }
    }

    /// <summary>
    /// Clamps to _stepMax rather than to the slider's own maximum; with a step of 0.1, 0.95 becomes
    /// 1.05 and is pulled back to 1.0.
    /// </summary>
    public override void Move_Right()
    {
        _slider.value += _step;
        if (_slider.value > _stepMax)
        {
            _slider.value = _stepMax;
        }
    }

    public override void OnConfirm()
    {
        Confirm(_slider.value);
    }
}
