/*
 * Tracks the gamepads in AvailableGamepads and makes the first one on which any button is pressed
 * the primary pad, then hands it to the main menu. It also ramps rumble up over a given time
 * through GamepadInput.SetMotorSpeeds and stops it at the end.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamepadManager : SingletonMonoBehaviour<GamepadManager>
{
    [System.NonSerialized]
    public GamepadInput PrimaryGamepad;
    public GamepadInput[] AvailableGamepads;



    public bool PressedButtonOnce;

    public void PlayRumble(GamepadInput gamepad, float lowFrequeny, float highFrequeny, float timeLength)
    {
        if (gamepad == null)
        {
            return;
        }

        StartCoroutine(PlayRumbleRoutine(gamepad, lowFrequeny, highFrequeny, timeLength));
    }

    System.Collections.IEnumerator PlayRumbleRoutine(GamepadInput gamepad, float lowFrequeny, float highFrequeny, float timeLength)
    {
        float timer = timeLength;
        // Ramp grows from 0 towards 1 as the timer runs down, so rumble builds up: with timeLength
        // 1 and a target of 0.8, ramp is 0.25 after 0.25 s and the speed is 0.2. A timeLength of 0
        // or less skips the loop and only sets the motors to zero.
        while (timer  > 0)
        {
            float ramp= 1 - timer  /timeLength;

            float lowSpeed = Mathf.Lerp(0, lowFrequeny,ramp);

            float highSpeed = Mathf.Lerp(0, highFrequeny, ramp);

            gamepad.SetMotorSpeeds(lowSpeed, highSpeed);

            timer -=  Time.deltaTime;
            yield return null;
        }

        gamepad.SetMotorSpeeds(0,0);
    }

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < AvailableGamepads.Length; i++)
        {
            // Every pad gets the same handler, so whichever pad is pressed first reports itself.
            AvailableGamepads[i].OnButtonDownEvent.Add(new OnGamepadButtonEvent(WaitForAnyButtonToActivateGamepad));
        }
    }

    //brute force assign first gamepad that has any button pressed as primary gamepad for the menu
    private void WaitForAnyButtonToActivateGamepad(GamepadButtonId buttonId, GamepadInput gamePad, GamepadButtonSpecialId specialId)
    {
        if (PrimaryGamepad == null)
        {
            PrimaryGamepad = gamePad;
            PressedButtonOnce = true;


            //dont listen anymore for the other buttons
            for (int i = 0; i < AvailableGamepads.Length; i++)
            {
                // A newly built delegate removes the one added in Awake, because C# delegates
                // compare equal by target and method.
                AvailableGamepads[i].OnButtonDownEvent.Remove(new OnGamepadButtonEvent(WaitForAnyButtonToActivateGamepad));
            }
           



            if (SingletonMonoBehaviour<GamepadMainMenu>.Instance != null)
            {
                // The press that picked the pad is passed on as well, so that first press still
                // acts in the menu.
                SingletonMonoBehaviour<GamepadMainMenu>.Instance.ActivateGamepad(gamePad);
                SingletonMonoBehaviour<GamepadMainMenu>.Instance.OnPrimaryGamepadButtonDown(buttonId, gamePad, specialId);
            }
           

        }
    }

}
