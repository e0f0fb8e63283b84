/*
 * Base class for one player's gamepad read through the legacy Input axes. It builds axis names of
 * the form P{player}_AXIS_{n} and reads them either with a 0.2 dead zone or raw. It exposes stick,
 * trigger and arrow-pad values whose setters are left to subclasses. Button presses reach
 * listeners through three lists of OnGamepadButtonEvent delegates, one each for press, hold and
 * release, which the protected OnButton methods invoke in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamepadInput : MonoBehaviour
{
    //this allows up to 20 buttons per joystick, and 4 players/joysticks
    public const int MaxJoystickButtons=20;
    public const int MaxJoystickPlayers = 4;

    public const float CooldownForPadPress = 0.22f;
    

    // 1, 2, 3, 4 -> player index
    public uint GamepadPlayerIndex =1;

    public float LeftTrigger { get; protected set; }

    public float RightTrigger { get; protected set; }

    public Vector2 LeftStick { get; protected set; }

    public Vector2 RightStick { get; protected set; }

    public Vector2 Arrowpad { get; protected set; }

    public List<OnGamepadButtonEvent> OnButtonIsPressedDownEvent = new List<OnGamepadButtonEvent>();
    public List<OnGamepadButtonEvent> OnButtonDownEvent = new List<OnGamepadButtonEvent>();
    public List<OnGamepadButtonEvent> OnButtonUpEvent = new List<OnGamepadButtonEvent>();

    protected Vector2 LeftStickPrevious;
    protected Vector2 RightStickPrevious;
    protected Vector2 ArrowpadPrevious;

    /// <summary>
    /// Empty here, so rumble requested through GamepadManager does nothing unless a subclass
    /// overrides this method.
    /// </summary>
    public virtual void SetMotorSpeeds(float left, float right)
    {

    }

    protected string[] GetAllAxisForPlayer(uint playerIndex)
    {
        // Eight axes numbered from 1, so player 2 gets P2_AXIS_1 to P2_AXIS_8; each of these names
        // must exist in the Input Manager for Input.GetAxis to accept it.
        string[] allAxis = { "_AXIS_1", "_AXIS_2", "_AXIS_3", "_AXIS_4", "_AXIS_5", "_AXIS_6", "_AXIS_7", "_AXIS_8" };
        for (int i = 0; i < allAxis.Length; i++)
        {
            allAxis[i] = "P" + playerIndex.ToString() + allAxis[i];
        }
        return allAxis;
    }

    protected string GetAxisNameFromAxisIndex(int axisIndex)
    {
        return "P" + GamepadPlayerIndex.ToString() + "_AXIS_" + axisIndex.ToString();
    }


    protected float GetAxisValue(int axisIndex)
    {
        float deadZone = 0.2f;

        float result = Input.GetAxis(GetAxisNameFromAxisIndex(axisIndex));

        // The dead zone is inclusive: 0.2 and -0.2 both give 0 while 0.21 is returned unchanged,
        // so output jumps from 0 to just over 0.2.
        if ((result <= deadZone) && (result >= -deadZone))
        {
            return 0f;
        }

        return result;
    }


    protected float GetRawAxisValue(int axisIndex)
    {
        // No dead zone is applied, and Input.GetAxisRaw returns the value without smoothing.
        return Input.GetAxisRaw(GetAxisNameFromAxisIndex(axisIndex));
    }


    protected void DebugPrintAllAxisValues()
    {
        string[] allAxis = GetAllAxisForPlayer(GamepadPlayerIndex);

        for (int i = 0; i < allAxis.Length; i++)
        {
            // Uses i + 1 because axis names are 1-based while the array is 0-based.
            float val = GetAxisValue(i + 1);
            if (val != 0)
            {
                Debug.Log(allAxis[i] + ":" + val);
            }

        }
    }


    protected virtual void OnButtonDown(GamepadButtonId id, KeyCode hardwareKey, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
    {
        for (int i = 0; i < OnButtonDownEvent.Count; i++)
        {
            // hardwareKey is not forwarded; listeners receive the logical id, this pad and the
            // special id.
            OnButtonDownEvent[i].Invoke(id, this, specialId);
        }
    }


    protected virtual void OnButtonAlwaysDown(GamepadButtonId id, KeyCode hardwareKey, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
    {
        for (int i = 0; i < OnButtonIsPressedDownEvent.Count; i++)
        {
            OnButtonIsPressedDownEvent[i].Invoke(id, this, specialId);
        }
    }

    protected virtual void OnButtonUp(GamepadButtonId id, KeyCode hardwareKey, GamepadButtonSpecialId specialId = GamepadButtonSpecialId.None)
    {
        for (int i = 0; i < OnButtonUpEvent.Count; i++)
        {
            OnButtonUpEvent[i].Invoke(id, this, specialId);
        }
    }

}
