/*
 * Options carousel over plain strings that wraps at both ends and reports the chosen index through
 * Confirm. Its list can be replaced at runtime, and its label font follows the current language
 * through the localization change event.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using Assets.SimpleLocalization.Scripts;

public class UIOptions_Carousel_StringChoices : UIHorizontalOptions
{
    [SerializeField]
    private List<string> _choices = new List<string>();
    [SerializeField]
    private TMP_Text _currentChoice;

    private int _selectedIndex;
    public int SelectedIndex 
    { 
        get 
        { 
            return _selectedIndex; 
        }
        // Any negative value wraps to the last entry and any value past the end wraps to 0; e.g.
        // with 4 entries, 4 becomes 0. Each set rewrites the label.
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

            _currentChoice.text = _choices[_selectedIndex];
        }
    }

    public Action<int> Confirm { get; set; }

    public void Start()
    {
        UpdateFont();
        Assets.SimpleLocalization.Scripts.LocalizationManager.LocalizationChanged += UpdateFont;
    }

    public void OnDestroy()
    {
        // Removes the static handler so it no longer touches this destroyed label.
        Assets.SimpleLocalization.Scripts.LocalizationManager.LocalizationChanged -= UpdateFont;
    }

    void UpdateFont()
    {
        _currentChoice.font = SingletonMonoBehaviour<LocalizationController>.Instance.GetFontForCurrentLanguage(FontType.Secondary);
    }

    /// <summary>
    /// Replaces the list but leaves the index and label as they were; setting SelectedIndex
    /// afterwards shows the new entry and brings the index back into range.
    /// </summary>
    public void UpdateAvailableChoices(List<string> newChoices)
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
