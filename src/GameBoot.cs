/*
 * Boots the game: Awake caches the Kawase blur renderer feature from the URP renderer data, locks
 * and hides the cursor and adds the platform scene. Start asks SceneLoader to load the menu while
 * a coroutine reloads resolutions two frames later. The class also turns gamepad buttons into UI
 * hint text: HelperBuildButtonUI joins one entry per button, and each entry comes from
 * GetButtonImageForHotkey. That method maps a button to a sprite index in a shared atlas or, on
 * Steam with no gamepad, to a keyboard key name. GameSettings reads IsRunningOnLastGenHardware to
 * switch off Distortion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;

using DG.Tweening;

using Assets.SimpleLocalization.Scripts; //for localization

using TMPro;


using UnityEngine.InputSystem;

using System;

using UnityEngine.Rendering.Universal;

public class GameBoot : SingletonMonoBehaviour<GameBoot>
{
    public enum PlatformId { Steam=0, Switch=1, Xbox=2, PS4=3, Mobile=4, PS5=5 }
    public GameObject MouseEventSystem;

    /// <summary>
    /// Awake reads rendererFeatures[0] with an as-cast and calls SetActive on the result, so the
    /// first renderer feature here must be a KawaseBlur.
    /// </summary>
    public UniversalRendererData RenderPipelineDataRef;

    private string PlatformScene
    {
        get
        {
            return "SteamPlatform";
        }
    }

    /// <summary>
    /// Always Steam, so GetButtonImageForHotkey starts from its Steam case and picks the atlas row
    /// from the connected gamepad instead.
    /// </summary>
    public PlatformId ActivePlatform
    {
        get
        {
            return PlatformId.Steam;
        }
    }

    /// <summary>
    /// Two empty yields let two frames pass after Start before resolutions are reloaded, so the
    /// scenes requested in Awake and Start have begun loading first.
    /// </summary>
    private IEnumerator DelayStart()
    {
        yield return null;
        yield return null;
        
        //workaround bug with unity not loading resolutions after scene change. It kinda works, but UI may not load right.
        OptionsManager.LoadResolutions();
    }

    protected override void Awake()
    {
        base.Awake();


        KawaseBlur.KawaseBlurEffect = RenderPipelineDataRef.rendererFeatures[0] as KawaseBlur;

        //gfreatly improves loading times 
        KawaseBlur.KawaseBlurEffect.SetActive(true);
        // Enabling and then disabling leaves the blur switched off at boot after it has been
        // activated once.
        KawaseBlur.KawaseBlurEffect.SetActive(false);


        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;


        // Additive mode keeps this boot scene, and so this singleton, loaded alongside the
        // platform scene.
        SceneManager.LoadScene(PlatformScene, LoadSceneMode.Additive);
    }

    // Update is called once per frame
    void Update()
    {
    }

    void Start()
    {
        StartCoroutine(DelayStart());
        // DelayStart is started just before this call, so LoadMenu runs in this same frame, two
        // frames before the resolutions are reloaded.
        SingletonMonoBehaviour<SceneLoader>.Instance.LoadMenu();
    }


    //very specific boot load sequence for the game. Non-generic
    IEnumerator LoadSwitch()
    {
        //wait for both transforms to be updated.
        yield return null;
        yield return null;
        yield return null;


        #region PLATFORM LOGIN

        SceneManager.LoadScene("Menu", LoadSceneMode.Additive);
        yield return null;

        // Polls once per frame until SceneLoader reports the Menu scene, with no time limit.
        while (!SingletonMonoBehaviour<SceneLoader>.Instance.HasActiveSceneWithName("Menu"))
        {
            yield return null;
        }

        if (SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance != null)
        {
            // With a video background, the loading screen is only shown once the video is both
            // prepared and playing, each checked once per frame.
            if (SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.UseVideoBackground)
            {
                while (SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.VideoPlayerRef.isPrepared == false)
                {
                    Debug.Log("not prepared");
                    yield return null;
                }

                while (SingletonMonoBehaviour<GeometrySurvivor_MenuScene>.Instance.VideoPlayerRef.isPlaying == false)
                {
                    Debug.Log("not playing");
                    yield return null;


                }
            }
        }
        else
        {
            Debug.Log("no menu scene");
        }


        SingletonMonoBehaviour<LoadingManager>.Instance.Show(true);

        yield return null;
        if(SingletonMonoBehaviour<BootSplash>.Instance!= null)
        {
            // The boot splash is destroyed between showing and hiding the loading screen, one
            // frame apart on each side, so the swap happens behind it.
            Destroy(SingletonMonoBehaviour<BootSplash>.Instance.gameObject);
        }
        yield return null;


       
        SingletonMonoBehaviour<LoadingManager>.Instance.Hide(false);





        Debug.Log("prepare to enter menu");
        #endregion

    }


    public bool IsGamepadActive()
    {
        return Gamepad.current != null;
    }

    /// <summary>
    /// Builds one line of hint text with one entry per button, separated by three spaces and with
    /// none after the last. descriptionPerButton is read with the same index, so it needs at least
    /// as many entries as buttons. An empty buttons array returns an empty string. Each description
    /// goes through LocalizationManager.Localize before it is shown.
    /// </summary>
    public static string HelperBuildButtonUI(GamepadButtonId []buttons, string []descriptionPerButton)
    {
        string result = string.Empty;

        bool rawButtons=false;

        // With no gamepad, the key names from GetButtonImageForHotkey, such as SPACE, are shown as
        // coloured text in brackets instead of TextMeshPro sprite tags.
        if (Gamepad.current == null)
        {
            rawButtons = true;
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            if(rawButtons)
            {
                result += string.Format("(<color=#F2B13E>{0}</color>) {1}", GetButtonImageForHotkey(buttons[i]), LocalizationManager.Localize(descriptionPerButton[i]));
            }
            else
            {
                // Here the returned number is a sprite index: a DualShock Square button gives
                // <sprite=12/>.
                result += string.Format("<sprite={0}/> {1}", GetButtonImageForHotkey(buttons[i]), LocalizationManager.Localize(descriptionPerButton[i]));
            }

            if (i + 1 < buttons.Length)
            {
                result += "   ";
            }
        }

        return result;
    }

    //buttons ids are ordered in atlas!
    public static string GetButtonImageForHotkey(GamepadButtonId id)
    {
        // The offset picks the atlas row: 0 for Steam and Xbox pads, 10 for PlayStation and 20 for
        // Switch. Each row holds ten buttons in a platform-specific order, so the same button maps
        // to a different index on each platform.
        int offset=0;

        PlatformId platform = SingletonMonoBehaviour<GameBoot>.Instance.ActivePlatform;
        switch (platform) {
            case PlatformId.Switch: offset = 20; break;
            case PlatformId.PS4:
            case PlatformId.PS5:
                offset = 10; break;
            // On Steam the controller decides the row. A DualShock, matched by class or device
            // name, is treated as PS4, and a Switch Pro controller or any device whose name
            // contains Nintendo is treated as Switch. Any other pad keeps offset 0 and the Steam
            // layout.
            case PlatformId.Steam:
                {
                    Gamepad gamepad = Gamepad.current;
                    string name = string.Empty;
                    if (gamepad != null && gamepad.device != null)
                    {
                        name = gamepad.device.name;
                        if(gamepad is UnityEngine.InputSystem.DualShock.DualShockGamepad || name.Contains("DualShock"))
                        {
                            offset = 10;
                            platform = PlatformId.PS4;
                        }
                        else if(gamepad is UnityEngine.InputSystem.Switch.SwitchProControllerHID || name.Contains("Nintendo"))
                        {
                            offset = 20;
                            platform = PlatformId.Switch;
                        }
                    }
                }
                break;

        }

        // Uses the platform as possibly rewritten above; on Steam with a Switch Pro pad, offset is
        // 20 and Y_or_TRIANGLE gives 20 + 2 = "22".
        switch (platform) { 
            case PlatformId.Switch:
            {
                switch (id)
                {

                    case GamepadButtonId.A_or_CROSS: return offset.ToString();

                    case GamepadButtonId.B_or_CIRCLE: return (offset + 1).ToString();

                    case GamepadButtonId.Y_or_TRIANGLE: return (offset + 2).ToString();

                    case GamepadButtonId.X_or_SQUARE: return (offset + 3).ToString();

                    case GamepadButtonId.RightTriggerButton_or_ZR: return (offset + 4).ToString();

                    case GamepadButtonId.LeftTriggerButton_or_ZL: return (offset + 5).ToString();

                    case GamepadButtonId.LEFTBUMPER: return (offset + 6).ToString();

                    case GamepadButtonId.RIGHTBUMPER: return (offset + 7).ToString();

                    case GamepadButtonId.LEFTSTICK: return (offset + 8).ToString();

                    case GamepadButtonId.RIGHTSTICK: return (offset + 9).ToString();
                }
            }
            break;

            case PlatformId.PS4:
            case PlatformId.PS5:
                {
                switch (id)
                {

                    case GamepadButtonId.A_or_CROSS: return offset.ToString();

                    case GamepadButtonId.B_or_CIRCLE: return (offset + 1).ToString();

                    // The PlayStation order puts Square before Triangle: X_or_SQUARE is offset + 2
                    // and Y_or_TRIANGLE is offset + 4, so Square on a PS5 is "12".
                    case GamepadButtonId.Y_or_TRIANGLE: return (offset + 4).ToString();

                    case GamepadButtonId.X_or_SQUARE: return (offset + 2).ToString();

                    case GamepadButtonId.RightTriggerButton_or_ZR: return (offset + 3).ToString();

                    case GamepadButtonId.LeftTriggerButton_or_ZL: return (offset + 5).ToString();

                    case GamepadButtonId.LEFTBUMPER: return (offset + 6).ToString();

                    case GamepadButtonId.RIGHTBUMPER: return (offset + 7).ToString();

                    case GamepadButtonId.LEFTSTICK: return (offset + 8).ToString();

                    case GamepadButtonId.RIGHTSTICK: return (offset + 9).ToString();
                }
            }
            break;

            case PlatformId.Xbox:
            {
                switch (id)
                {

                    case GamepadButtonId.A_or_CROSS: return offset.ToString();

                    case GamepadButtonId.Y_or_TRIANGLE: return (offset + 1).ToString();

                    case GamepadButtonId.X_or_SQUARE: return (offset + 2).ToString();

                    case GamepadButtonId.RightTriggerButton_or_ZR: return (offset + 3).ToString();

                    case GamepadButtonId.LeftTriggerButton_or_ZL: return (offset + 4).ToString();

                    case GamepadButtonId.B_or_CIRCLE: return (offset + 5).ToString();

                    case GamepadButtonId.LEFTBUMPER: return (offset + 6).ToString();

                    case GamepadButtonId.RIGHTBUMPER: return (offset + 7).ToString();

                    case GamepadButtonId.LEFTSTICK: return (offset + 8).ToString();

                    case GamepadButtonId.RIGHTSTICK: return (offset + 9).ToString();
                }
            }
            break;

            case PlatformId.Steam:
            {
                // Without any gamepad, keyboard names are returned for three buttons only; every
                // other button falls through to offset, which is 0 here, and so shows as "0".
                if (Gamepad.current==null)
                {
                    switch (id)
                    {
                        //keyboard
                        case GamepadButtonId.A_or_CROSS: return "SPACE";
                        case GamepadButtonId.Y_or_TRIANGLE: return "Y";
                        case GamepadButtonId.B_or_CIRCLE: return "ESC";


                    }
                    return offset.ToString();
                }

                switch (id)
                {

                    case GamepadButtonId.A_or_CROSS: return offset.ToString();

                    case GamepadButtonId.Y_or_TRIANGLE: return (offset + 1).ToString();

                    case GamepadButtonId.X_or_SQUARE: return (offset + 2).ToString();

                    case GamepadButtonId.RightTriggerButton_or_ZR: return (offset + 3).ToString();

                    case GamepadButtonId.LeftTriggerButton_or_ZL: return (offset + 4).ToString();

                    case GamepadButtonId.B_or_CIRCLE: return (offset + 5).ToString();

                    case GamepadButtonId.LEFTBUMPER: return (offset + 6).ToString();

                    case GamepadButtonId.RIGHTBUMPER: return (offset + 7).ToString();

                    case GamepadButtonId.LEFTSTICK: return (offset + 8).ToString();

                    case GamepadButtonId.RIGHTSTICK: return (offset + 9).ToString();
                }
            }
            break;

        }

        // Reached when the chosen platform's switch has no case for the button, and returns the
        // first index of the row.
        return offset.ToString();
    }


    /// <summary>
    /// True only on Switch, Xbox One through GameCore and PS4; GameSettings.Load uses it to force
    /// Distortion off.
    /// </summary>
    public static bool IsRunningOnLastGenHardware()
    {
        if (Application.platform == RuntimePlatform.Switch)
        {
            return true;
        }

        if (Application.platform == RuntimePlatform.GameCoreXboxOne)
        {
            return true;
        }

        if (Application.platform == RuntimePlatform.PS4)
        {
            return true;
        }


        return false;
    }
}
