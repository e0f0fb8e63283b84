/// <summary>
/// Callback for a gamepad button event carrying button, pad and special context.
/// </summary>
public delegate void OnGamepadButtonEvent(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId);
