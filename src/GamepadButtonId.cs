/// <summary>
/// Gamepad inputs with Unknown at 0, the default for an unset value; stick directions and triggers
/// have entries separate from the stick press buttons.
/// </summary>
public enum GamepadButtonId
{
    Unknown,
    A_or_CROSS,
    B_or_CIRCLE,
    X_or_SQUARE,
    Y_or_TRIANGLE,
    START,
    SELECT,
    LEFT,
    UP,
    RIGHT,
    DOWN,
    LEFTBUMPER,
    RIGHTBUMPER,
    LEFTSTICK,
    RIGHTSTICK,
    LEFTSTICK_LEFT,
    LEFTSTICK_UP,
    LEFTSTICK_RIGHT,
    LEFTSTICK_DOWN,
    RIGHTSTICK_LEFT,
    RIGHTSTICK_UP,
    RIGHTSTICK_RIGHT,
    RIGHTSTICK_DOWN,
    CYCLE_L_R,
    LeftTriggerButton_or_ZL,
    RightTriggerButton_or_ZR
}
