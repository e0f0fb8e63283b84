/*
 * Options carousel in which each choice carries its own font, so every entry is drawn in the font
 * paired with it; the chosen index goes out through Confirm.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;

public class UIOptions_Carousel_StringWithFontChoices : UIHorizontalOptions
{
    [SerializeField]
    private List<ValueTuple<string, TMP_FontAsset>> _choices = new List<ValueTuple<string, TMP_FontAsset>>();
    [SerializeField]
    private TMP_Text _currentChoice;

    private int _selectedIndex;
    public int SelectedIndex 
    { 
        get 
        { 
            return _selectedIndex; 
        }
        // Wraps like the other carousels, e.g. with 2 entries -1 becomes 1, and applies both the
        // text and the font of the chosen pair.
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

            _currentChoice.text = _choices[_selectedIndex].Item1;
            _currentChoice.font = _choices[_selectedIndex].Item2;
        }
    }

    public Action<int> Confirm { get; set; }

    /// <summary>
    /// Swaps in the new list without touching the index or the label; set SelectedIndex afterwards
    /// to refresh them.
    /// </summary>
    public void UpdateAvailableChoices(List<ValueTuple<string, TMP_FontAsset>> newChoices)
    {
        _choices.Clear();
        _choices.AddRange(newChoices);
    }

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
