/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static SpringUtils;
using DG.Tweening;

public class GameplayGUIHelper : MonoBehaviour
{
}
