/*
 * An options row whose confirmation invokes the Confirm action, which must be assigned first.
 */
using UnityEngine;

public class UIOptions_Button : UIHorizontalOptions
{    
    public System.Action Confirm { get; set; }

    public override void OnConfirm()
    {
        Confirm();
    }
}
