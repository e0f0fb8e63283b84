/*
 * Abstract base for a menu row that can be highlighted, stepped left and right, and confirmed.
 * Subclasses supply OnConfirm and may override Move_Left and Move_Right, which do nothing by
 * default.
 */
using Assets.SimpleLocalization;
using UnityEngine;
using UnityEngine.UI;

public abstract class UIHorizontalOptions : MonoBehaviour
{
    [SerializeField]
    private GameObject[] Selected;
    [SerializeField]
    private GameObject[] Unselected;
    public bool AutoConfirmWhenMoveLeftRight = false;
    public abstract void OnConfirm();

    /// <summary>
    /// Selection is read from the active state of the first Selected object, so Selected must hold
    /// at least one object.
    /// </summary>
    public bool IsSelected()
    {
        return Selected[0].activeSelf;
    }

    public void SetToSelected()
    {
        for(int i = 0; i < Selected.Length; i++)
        {            
            Selected[i].SetActive(true);
        }

        for (int i = 0; i < Unselected.Length; i++)
        {
            Unselected[i].SetActive(false);
        }
    }
    public void SetToUnselected()
    {        
        for (int i = 0; i < Selected.Length; i++)
        {
            Selected[i].SetActive(false);
        }

        for (int i = 0; i < Unselected.Length; i++)
        {
            Unselected[i].SetActive(true);
        }
    }

    public virtual void Move_Left()
    {
    }

    public virtual void Move_Right()
    {
    }

}
