/*
 * Routes primary-gamepad input to the main menu and to whichever submenu is open. Awake adds two
 * handlers to the gamepad manager's primary gamepad and OnDestroy removes them, so input reaches
 * this object only between those calls. A button-down is dropped while the loading fade screen is
 * active. Otherwise it is sent as a HotkeyId to the first visible screen in a fixed order:
 * options, statistics, shop, ship selection, and otherwise the menu scene. Button-up only matters
 * for ship selection, and buttons with no case in the chosen switch are ignored.
 */
using UnityEngine;
using TMPro;

public class GamepadMainMenu : SingletonMonoBehaviour<GamepadMainMenu>
{
    [SerializeField] public TextMeshProUGUI ConsoleButtonsHelper;

    /// <summary>
    /// base.Awake runs first, and the subscription is skipped when GamepadManager or its primary
    /// gamepad is missing, so no gamepad input reaches this menu until ActivateGamepad is called.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if(SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
        {
            ActivateGamepad(SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad);
        }
    }

    /// <summary>
    /// Removes the same two handlers that ActivateGamepad adds, before base.OnDestroy runs, and
    /// removes nothing when the manager or its primary gamepad is already gone.
    /// </summary>
    protected override void OnDestroy()
    {
        if (SingletonMonoBehaviour<GamepadManager>.Instance != null && SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad != null)
        {
            SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Remove(OnPrimaryGamepadButtonDown);
            SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonUpEvent.Remove(OnPrimaryGamepadButtonUp);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Registers both handlers on the manager's PrimaryGamepad, so that manager and gamepad must
    /// exist when this is called or the access throws.
    /// </summary>
    public void ActivateGamepad(GamepadInput gamepad)
    {
        SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonDownEvent.Add(OnPrimaryGamepadButtonDown);
        SingletonMonoBehaviour<GamepadManager>.Instance.PrimaryGamepad.OnButtonUpEvent.Add(OnPrimaryGamepadButtonUp);
    }

    /// <summary>
    /// The visibility checks run in order, so when two screens report visible at once the earlier
    /// one in the chain gets the input, for example options open over statistics receive every
    /// press. LoadingManager and all four menu singletons are dereferenced without null checks, so
    /// each must exist whenever a button is pressed.
    /// </summary>
    public void OnPrimaryGamepadButtonDown(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        // While the fade screen is active in the hierarchy every press is swallowed, so no menu
        // receives input during a load fade.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.FadeScreen.gameObject.activeInHierarchy == true)
        {
            return;
        }

        if(SingletonMonoBehaviour<OptionsManager>.Instance.IsVisible() == true)
        {
            // Maps the face buttons to action hotkeys (A/cross to main, B/circle to secondary,
            // Y/triangle to third) and the directional buttons to the Move hotkeys, and the
            // statistics and shop branches repeat this mapping.
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                        break;
                    }

                case GamepadButtonId.B_or_CIRCLE:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                        break;
                    }

                case GamepadButtonId.Y_or_TRIANGLE:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                        break;
                    }

                case GamepadButtonId.UP:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveUp);
                        break;
                    }

                case GamepadButtonId.DOWN:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveDown);
                        break;
                    }

                case GamepadButtonId.LEFT:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                        break;
                    }

                case GamepadButtonId.RIGHT:
                    {
                        SingletonMonoBehaviour<OptionsManager>.Instance.OnButtonDown(HotkeyId.MoveRight);
                        break;
                    }
            }
        }      
        else if(SingletonMonoBehaviour<StatisticsMenu>.Instance.IsVisible() == true)
        {
            // Reached only when options is hidden, and uses the same seven-button mapping.
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                        break;
                    }

                case GamepadButtonId.B_or_CIRCLE:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                        break;
                    }

                case GamepadButtonId.Y_or_TRIANGLE:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                        break;
                    }

                case GamepadButtonId.UP:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.MoveUp);
                        break;
                    }

                case GamepadButtonId.DOWN:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.MoveDown);
                        break;
                    }

                case GamepadButtonId.LEFT:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                        break;
                    }

                case GamepadButtonId.RIGHT:
                    {
                        SingletonMonoBehaviour<StatisticsMenu>.Instance.OnButtonDown(HotkeyId.MoveRight);
                        break;
                    }
            }
        }
        else if(SingletonMonoBehaviour<ShopMenu>.Instance.IsVisible() == true)
        {
            // Reached only when options and statistics are both hidden.
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                        break;
                    }

                case GamepadButtonId.B_or_CIRCLE:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                        break;
                    }

                case GamepadButtonId.Y_or_TRIANGLE:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.ThirdActionButton);
                        break;
                    }

                case GamepadButtonId.UP:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.MoveUp);
                        break;
                    }

                case GamepadButtonId.DOWN:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.MoveDown);
                        break;
                    }

                case GamepadButtonId.LEFT:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                        break;
                    }

                case GamepadButtonId.RIGHT:
                    {
                        SingletonMonoBehaviour<ShopMenu>.Instance.OnButtonDown(HotkeyId.MoveRight);
                        break;
                    }
            }
        }
        else if (SingletonMonoBehaviour<ChooseShipMenu>.Instance.IsVisible() == true)
        {
            // Ship selection gets no third action, because Y/triangle has no case here and is
            // dropped.
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                        break;
                    }

                case GamepadButtonId.B_or_CIRCLE:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.SecondaryActionButton);
                        break;
                    }

                case GamepadButtonId.UP:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.MoveUp);
                        break;
                    }

                case GamepadButtonId.DOWN:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.MoveDown);
                        break;
                    }

                case GamepadButtonId.LEFT:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                        break;
                    }

                case GamepadButtonId.RIGHT:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonDown(HotkeyId.MoveRight);
                        break;
                    }
            }
        }
        else
        {
            // Fallback when no submenu is visible: only A/cross and the four directions reach the
            // menu scene, whose OnButtonDown then decides by its own onboarding state, and
            // B/circle and Y/triangle do nothing here.
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.OnButtonDown(HotkeyId.MainActionButton);
                        break;
                    }

                case GamepadButtonId.UP:
                    {
                        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.OnButtonDown(HotkeyId.MoveUp);
                        break;
                    }

                case GamepadButtonId.DOWN:
                    {
                        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.OnButtonDown(HotkeyId.MoveDown);
                        break;
                    }

                case GamepadButtonId.LEFT:
                    {
                        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.OnButtonDown(HotkeyId.MoveLeft);
                        break;
                    }

                case GamepadButtonId.RIGHT:
                    {
                        SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.OnButtonDown(HotkeyId.MoveRight);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Releases are forwarded only for A/cross while ship selection is visible, giving the ship
    /// menu a release to match the A/cross press it received in OnPrimaryGamepadButtonDown.
    /// </summary>
    public void OnPrimaryGamepadButtonUp(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        // Same fade-screen guard as the press handler, so a release during a fade is dropped even
        // if its press was delivered.
        if (SingletonMonoBehaviour<LoadingManager>.Instance.FadeScreen.gameObject.activeInHierarchy == true)
        {
            return;
        }

        // Unlike the press handler, no other screen is checked first, so a release still reaches
        // ship selection while options, statistics or shop is visible on top of it.
        if (SingletonMonoBehaviour<ChooseShipMenu>.Instance.IsVisible() == true)
        {
            switch (buttonId)
            {
                case GamepadButtonId.A_or_CROSS:
                    {
                        SingletonMonoBehaviour<ChooseShipMenu>.Instance.OnButtonUp(HotkeyId.MainActionButton);
                        break;
                    }
            }
        }
    }
}
