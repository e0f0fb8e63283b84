/*
 * Routes the primary gamepad to gameplay and UI. Awake subscribes the button handler and OnDestroy
 * removes it, in both cases only when the gamepad manager and its primary pad exist. Every frame,
 * Update turns stick or d-pad input into the player ship's movement direction. The button handler
 * ignores input while the loading fade screen is active. Otherwise it sends each press to the
 * first open screen in a fixed order: options, pause menu, UI manager, statistics, then mutation.
 * When none of these is open, it handles pausing and d-pad movement.
 */
using TMPro;
using UnityEngine;

public class GamepadGame : SingletonMonoBehaviour<GamepadGame>
{
    public TextMeshProUGUI ConsoleButtonsHelper;

    /// <summary>
    /// The handler is subscribed only here, so buttons go unhandled by this object if no primary
    /// gamepad exists at Awake.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
        {
            SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Add(OnPrimaryGamepadButtonDown) ;
        }
    }

    protected override void OnDestroy()
    {
        // Removes the same handler before base teardown, so the gamepad's event list stops
        // referring to this destroyed object.
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
        {
            SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Remove(OnPrimaryGamepadButtonDown);
        }
        base.OnDestroy();
    }
    /// <summary>
    /// Reads the left stick every frame and writes it to the player ship; while the stick rests in
    /// the dead zone, the held d-pad direction is written instead.
    /// </summary>
    private void Update()
    {
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
        {
            Vector2 StickDir = SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.LeftStick;
            // Each axis is zeroed on its own when it lies strictly inside the dead zone. With a
            // threshold of 0.2, a stick reading of (0.15, 0.6) becomes (0, 0.6).
            if (StickDir.x < SingletonMonoBehaviour<GameSettings>.Instance.Options.JoystickDeadZoneThreshold && StickDir.x > -SingletonMonoBehaviour<GameSettings>.Instance.Options.JoystickDeadZoneThreshold)
            {
                StickDir.x = 0f;
            }
            if (StickDir.y < SingletonMonoBehaviour<GameSettings>.Instance.Options.JoystickDeadZoneThreshold && StickDir.y > -SingletonMonoBehaviour<GameSettings>.Instance.Options.JoystickDeadZoneThreshold)
            {
                StickDir.y = 0f;
            }
            // The d-pad counts only when both stick axes were zeroed, so any stick input outside
            // the dead zone takes priority.
            if (StickDir == Vector2.zero)
            {
                StickDir = SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.Arrowpad;
            }
            // Input of length 0.8 or more is scaled to unit length. For example, (0.6, 0.6), with
            // a length of about 0.85, becomes about (0.71, 0.71); weaker input keeps its length.
            if (StickDir.magnitude >= 0.8f) //Normalize strong stick input for easier use
            {
                StickDir = (StickDir.normalized * 100f).normalized;
            }
            // Stick x maps to world x and stick y to world z; the world y component is left at 0.
            SingletonMonoBehaviour<PlayerShip>.Instance.GamepadDirection = new Vector3(StickDir.x, 0f, StickDir.y);
        }
    }
    /// <summary>
    /// Only the first open screen in the chain receives the press. Buttons that screen does not map
    /// are dropped instead of being passed on to gameplay.
    /// </summary>
    public void OnPrimaryGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        // While the fade screen is active, every press is ignored, START included.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.FadeScreen.gameObject.activeInHierarchy == true)
        {
            return;
        }

        // Options is checked first, so when both options and the pause menu are visible, the
        // options screen gets the input.
        if (SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible() == true)
        {
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                    break;
                case GamepadButtonId.B_or_CIRCLE:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                    break;
                case GamepadButtonId.Y_or_TRIANGLE:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                    break;
                case GamepadButtonId.UP:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveUp);
                    break;
                case GamepadButtonId.DOWN:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveDown);
                    break;
                case GamepadButtonId.LEFT:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                    break;
                case GamepadButtonId.RIGHT:
                    SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveRight);
                    break;
            }
        }
        else if (SingletonMonoBehaviour<UIPauseMenu>.Instance.IsVisible() == true)
        {
            // On the pause menu, START sends the Menu hotkey to it instead of opening the menu
            // again.
            switch (buttonId)
            {
                case GamepadButtonId.LEFT:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                    break;
                case GamepadButtonId.RIGHT:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.MoveRight);
                    break;
                case GamepadButtonId.DOWN:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.MoveDown);
                    break;
                case GamepadButtonId.UP:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.MoveUp);
                    break;
                case GamepadButtonId.A_or_CROSS:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                    break;
                case GamepadButtonId.B_or_CIRCLE:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                    break;
                case GamepadButtonId.START:
                   SingletonMonoBehaviour<UIPauseMenu>.Instance.OnButtonDown(HotkeyId.Menu);
                    break;
            }

        }
        else if (SingletonMonoBehaviour<UI_Manager>.Instance.IsVisible() == true)
        {
            // The general UI gets left, right and the three face buttons; up and down are not
            // forwarded.
            switch (buttonId)
            {
                case GamepadButtonId.LEFT:
                    SingletonMonoBehaviour<UI_Manager>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                    break;
                case GamepadButtonId.RIGHT:
                    SingletonMonoBehaviour<UI_Manager>.Instance.OnButtonDown(HotkeyId.MoveRight);
                    break;
                case GamepadButtonId.A_or_CROSS:
                    SingletonMonoBehaviour<UI_Manager>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                    break;
                case GamepadButtonId.B_or_CIRCLE:
                    SingletonMonoBehaviour<UI_Manager>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                    break;
                case GamepadButtonId.Y_or_TRIANGLE:
                    SingletonMonoBehaviour<UI_Manager>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                    break;
            }
        }
        else if (SingletonMonoBehaviour<UIStatistics>.Instance.IsVisible() == true)
        {
            // The statistics screen accepts only the confirm button.
            if (buttonId == GamepadButtonId.A_or_CROSS)
            {
                SingletonMonoBehaviour<UIStatistics>.Instance.OnButtonDown(HotkeyId.MainActionButton);
            }
        }
        else if (SingletonMonoBehaviour<UIMutation>.Instance.IsReadyForInput() == true)
        {
            // Mutation checks readiness rather than visibility, so presses made before it is ready
            // fall through to the gameplay branch.
            if (buttonId == GamepadButtonId.A_or_CROSS)
            {
                SingletonMonoBehaviour<UIMutation>.Instance.OnButtonDown(HotkeyId.MainActionButton);
            }
        }
        else
        {
            // In gameplay the d-pad sets a fixed direction on its press; Update keeps writing it
            // from the arrowpad while it is held.
            switch (buttonId)
            {
                // START opens the pause menu only from gameplay.
                case GamepadButtonId.START:
                    SingletonMonoBehaviour<UIPauseMenu>.Instance.ShowPauseMenu();
                    break;
                case GamepadButtonId.UP:
                    // Vector3.forward is +z, which matches the stick's up direction as Update maps
                    // it.
                    SingletonMonoBehaviour<PlayerShip>.Instance.GamepadDirection = Vector3.forward;
                    break;
                case GamepadButtonId.DOWN:
                    SingletonMonoBehaviour<PlayerShip>.Instance.GamepadDirection = Vector3.back;
                    break;
                case GamepadButtonId.LEFT:
                    SingletonMonoBehaviour<PlayerShip>.Instance.GamepadDirection = Vector3.left;
                    break;
                case GamepadButtonId.RIGHT:
                    SingletonMonoBehaviour<PlayerShip>.Instance.GamepadDirection = Vector3.right;
                    break;
            }
        }

    }
  
}
