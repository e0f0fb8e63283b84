/// <summary>
/// Extra context for a button event; None is the default.
/// </summary>
public enum GamepadButtonSpecialId
{
    None,
    JoystickContinuedMovement,
}
