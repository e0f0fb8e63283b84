using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// The player's device for menus, pause and the mutation screen: the keyboard and the connected pad,
/// read through the Input System every frame. Keyboard keys are the ones the game's prompts name
/// (GameBoot.GetButtonImageForHotkey): SPACE is A, ESC is B, Y is Y; the arrow keys are the d-pad
/// and P is START (pause). A pad gives every button, its sticks, triggers and rumble.
/// </summary>
public class InputSystemGamepad : GamepadInput
{
    struct Binding
    {
        public GamepadButtonId Id;
        public KeyCode Key, PadKey;
        public Func<Keyboard, ButtonControl> Keyboard;
        public Func<Gamepad, ButtonControl> Pad;

        public Binding(GamepadButtonId id, Func<Gamepad, ButtonControl> pad, KeyCode padKey = KeyCode.None, KeyCode key = KeyCode.None, Func<Keyboard, ButtonControl> keyboard = null)
        {
            Id = id; Pad = pad; PadKey = padKey; Key = key; Keyboard = keyboard;
        }
    }

    static readonly Binding[] Bindings =
    {
        new Binding(GamepadButtonId.A_or_CROSS, p => p.buttonSouth, KeyCode.JoystickButton0, KeyCode.Space, k => k.spaceKey),
        new Binding(GamepadButtonId.B_or_CIRCLE, p => p.buttonEast, KeyCode.JoystickButton1, KeyCode.Escape, k => k.escapeKey),
        new Binding(GamepadButtonId.X_or_SQUARE, p => p.buttonWest, KeyCode.JoystickButton2),
        new Binding(GamepadButtonId.Y_or_TRIANGLE, p => p.buttonNorth, KeyCode.JoystickButton3, KeyCode.Y, k => k.yKey),
        new Binding(GamepadButtonId.LEFTBUMPER, p => p.leftShoulder, KeyCode.JoystickButton4),
        new Binding(GamepadButtonId.RIGHTBUMPER, p => p.rightShoulder, KeyCode.JoystickButton5),
        new Binding(GamepadButtonId.SELECT, p => p.selectButton, KeyCode.JoystickButton6),
        new Binding(GamepadButtonId.START, p => p.startButton, KeyCode.JoystickButton7, KeyCode.P, k => k.pKey),
        new Binding(GamepadButtonId.LEFTSTICK, p => p.leftStickButton, KeyCode.JoystickButton8),
        new Binding(GamepadButtonId.RIGHTSTICK, p => p.rightStickButton, KeyCode.JoystickButton9),
        new Binding(GamepadButtonId.UP, p => p.dpad.up, KeyCode.None, KeyCode.UpArrow, k => k.upArrowKey),
        new Binding(GamepadButtonId.DOWN, p => p.dpad.down, KeyCode.None, KeyCode.DownArrow, k => k.downArrowKey),
        new Binding(GamepadButtonId.LEFT, p => p.dpad.left, KeyCode.None, KeyCode.LeftArrow, k => k.leftArrowKey),
        new Binding(GamepadButtonId.RIGHT, p => p.dpad.right, KeyCode.None, KeyCode.RightArrow, k => k.rightArrowKey),
        new Binding(GamepadButtonId.LeftTriggerButton_or_ZL, p => p.leftTrigger),
        new Binding(GamepadButtonId.RightTriggerButton_or_ZR, p => p.rightTrigger),
        new Binding(GamepadButtonId.LEFTSTICK_UP, p => p.leftStick.up),
        new Binding(GamepadButtonId.LEFTSTICK_DOWN, p => p.leftStick.down),
        new Binding(GamepadButtonId.LEFTSTICK_LEFT, p => p.leftStick.left),
        new Binding(GamepadButtonId.LEFTSTICK_RIGHT, p => p.leftStick.right),
        new Binding(GamepadButtonId.RIGHTSTICK_UP, p => p.rightStick.up),
        new Binding(GamepadButtonId.RIGHTSTICK_DOWN, p => p.rightStick.down),
        new Binding(GamepadButtonId.RIGHTSTICK_LEFT, p => p.rightStick.left),
        new Binding(GamepadButtonId.RIGHTSTICK_RIGHT, p => p.rightStick.right),
    };

    public override void SetMotorSpeeds(float left, float right)
    {
        if (Gamepad.current != null)
        {
            Gamepad.current.SetMotorSpeeds(left, right);
        }
    }

    void Update()
    {
        Keyboard keyboard = Keyboard.current;
        Gamepad pad = Gamepad.current;

        LeftStickPrevious = LeftStick;
        RightStickPrevious = RightStick;
        ArrowpadPrevious = Arrowpad;
        LeftStick = pad != null ? pad.leftStick.ReadValue() : Vector2.zero;
        RightStick = pad != null ? pad.rightStick.ReadValue() : Vector2.zero;
        LeftTrigger = pad != null ? pad.leftTrigger.ReadValue() : 0f;
        RightTrigger = pad != null ? pad.rightTrigger.ReadValue() : 0f;
        Vector2 arrows = pad != null ? pad.dpad.ReadValue() : Vector2.zero;
        if (keyboard != null)
        {
            arrows += new Vector2(keyboard.rightArrowKey.ReadValue() - keyboard.leftArrowKey.ReadValue(), keyboard.upArrowKey.ReadValue() - keyboard.downArrowKey.ReadValue());
        }
        Arrowpad = Vector2.ClampMagnitude(arrows, 1f);

        for (int i = 0; i < Bindings.Length; i++)
        {
            Binding b = Bindings[i];
            ButtonControl key = keyboard != null && b.Keyboard != null && !KeyIsReadByScreen(b.Id) ? b.Keyboard(keyboard) : null;
            ButtonControl button = pad != null ? b.Pad(pad) : null;

            // One event per press even when both devices press in the same frame.
            if (key != null && key.wasPressedThisFrame) OnButtonDown(b.Id, b.Key);
            else if (button != null && button.wasPressedThisFrame) OnButtonDown(b.Id, b.PadKey);

            if (key != null && key.wasReleasedThisFrame) OnButtonUp(b.Id, b.Key);
            else if (button != null && button.wasReleasedThisFrame) OnButtonUp(b.Id, b.PadKey);

            if ((key != null && key.isPressed) || (button != null && button.isPressed)) OnButtonAlwaysDown(b.Id, b.Key);
        }
    }

    /// <summary>
    /// True when the screen that GamepadGame would hand this button to reads the same key itself:
    /// the upgrade, victory and defeat screens (UI_Manager: Space, arrows, Y) and the results screen
    /// (UIStatistics: Space). Their keys are not sent again, so a key acts once; a pad button still is.
    /// </summary>
    static bool KeyIsReadByScreen(GamepadButtonId id)
    {
        if (SingletonMonoBehaviour<GamepadGame>.Instance == null) return false;
        if (SingletonMonoBehaviour<OptionsManager>.Instance != null && SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible()) return false;
        if (SingletonMonoBehaviour<UIPauseMenu>.Instance != null && SingletonMonoBehaviour<UIPauseMenu>.Instance.IsVisible()) return false;
        if (SingletonMonoBehaviour<UI_Manager>.Instance != null && SingletonMonoBehaviour<UI_Manager>.Instance.IsVisible())
        {
            return id == GamepadButtonId.A_or_CROSS || id == GamepadButtonId.LEFT || id == GamepadButtonId.RIGHT || id == GamepadButtonId.Y_or_TRIANGLE;
        }
        if (SingletonMonoBehaviour<UIStatistics>.Instance != null && SingletonMonoBehaviour<UIStatistics>.Instance.IsVisible())
        {
            return id == GamepadButtonId.A_or_CROSS;
        }
        return false;
    }
}
