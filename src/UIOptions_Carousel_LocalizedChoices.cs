/*
 * Options carousel that cycles through localized TextData choices, shows the current one through a
 * LocalizeTextTMP, and reports its index through Confirm, which must be assigned before
 * confirming.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleLocalization;
using Assets.SimpleLocalization.Scripts;

public class UIOptions_Carousel_LocalizedChoices : UIHorizontalOptions
{
    [SerializeField]
    private List<TextData> _choices = new List<TextData>();
    [SerializeField]
    private LocalizeTextTMP _currentChoice;

    private int _selectedIndex;
    public int SelectedIndex 
    { 
        get 
        { 
            return _selectedIndex; 
        }
        // Wraps instead of clamping: with 3 choices, -1 becomes 2 and 3 becomes 0. Any
        // out-of-range value jumps to the far end rather than wrapping modulo the count. Every set
        // refreshes the displayed text, so the list must not be empty.
        set
        {
            if (value < 0)
            {
                _selectedIndex = _choices.Count - 1;
            }        
            else if (value > _choices.Count - 1)
            {
                _selectedIndex = 0;
            }
            else
            {
                _selectedIndex = value;
            }

            _currentChoice.UpdateTextAndApply(_choices[_selectedIndex]);
        }
    }

    public Action<int> Confirm { get; set; }
        
    public override void Move_Left()
    {
        SelectedIndex--;
    }

    public override void Move_Right()
    {
        SelectedIndex++;
    }

    public override void OnConfirm()
    {
        Confirm(SelectedIndex);
    }
}
