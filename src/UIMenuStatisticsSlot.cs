/*
 * Holds the inspector references for one statistics row: its MenuStatsId, its value and name
 * texts, and its selected and unselected visuals.
 */
using Assets.SimpleLocalization;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuStatisticsSlot : MonoBehaviour
{
    public MenuStatsId Id;
    public LocalizeTextTMP ValueTextRef;
    public TextMeshProUGUI NameRef;
    public GameObject Selected;
    public GameObject Unselected;
}
