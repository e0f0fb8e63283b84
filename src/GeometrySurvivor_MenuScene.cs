/*
 * Drives the main menu scene. Awake hooks the canvas to the world camera, resets sound and camera,
 * loads or creates profile slot 0, and starts either a looping background video or a still photo
 * depending on aspect ratio. Start plays the menu music and slides the default buttons into place
 * with damped springs, and Update highlights the button at SelectedIndex. OnButtonDown, fed by the
 * gamepad router, either dismisses onboarding, ignores input while profiles load, or moves the
 * selection and opens the chosen submenu.
 */
using static KawaseBlur;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using DG.Tweening;
using static SpringUtils;

public class GeometrySurvivor_MenuScene : SingletonMonoBehaviour<GeometrySurvivor_MenuScene>
{
    /// <summary>
    /// A press while WaitingToPressButton leaves onboarding, WaitingToLoadAsyncProfiles drops all
    /// input, and None is normal menu navigation, which is also the field's value unless set in the
    /// inspector.
    /// </summary>
    public enum OnBoardId
    {
        None,

        WaitingToPressButton,

        WaitingToLoadAsyncProfiles
    }

    public OnBoardId OnBoardState;

    public GameObject MainMenuButtonsRoot;

    /// <summary>
    /// Index into MainMenuButtonsRoot's children: MoveUp and MoveDown keep it between 0 and
    /// childCount - 1, and Update highlights only the child at this index.
    /// </summary>
    public int SelectedIndex;

    public Color SelectedColor = Color.red;

    public Color UnselectedColor = Color.white;

    public GameObject SceneCameraSetup;

    public Canvas RootCanvas;

    public GameObject MenuButtonsDefault, MenuButtonsOnboard;

    public VideoPlayer VideoPlayerRef, VideoPlayerRef2;

    public GameObject VideoBackground, PhotoBackground;

    public GameObject LoadingProfileAnimation;

    [System.NonSerialized] public bool IsCompletedVideoPlayOnce = false;

    public float ButtonsAnimationFrequency;

    public float ButtonsAnimationDamping;

    public float ButtonsAnimationOffset;

    /// <summary>
    /// Being static, it keeps its value when this scene is loaded again within one run, so the
    /// title sound in BootAnimation plays only on the first boot.
    /// </summary>
    private static bool IsFirstTime = true;

    /// <summary>
    /// An aspect ratio above 1.8 selects the photo: 1920x1080 gives about 1.78 and uses video,
    /// while 2560x1080 gives about 2.37 and uses the photo.
    /// </summary>
    public bool UseVideoBackground
    {
        get
        {
            float ratio = (float)Screen.width / (float)Screen.height;
            if (ratio > 1.8f)
            {
                return false;
            }
            return true;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        RootCanvas.worldCamera = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef;

        SingletonMonoBehaviour<SoundFXEngine>.Instance.RecycleAllNow();

        SingletonMonoBehaviour<WorldCameraManager>.Instance.SetCameraPosition(SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Steady, SceneCameraSetup.transform);
        SingletonMonoBehaviour<WorldCameraManager>.Instance.VCam_Steady.gameObject.SetActive(true);

        KawaseBlurEffect.SetActive(false);


        // Loads profile slot 0, and when that call does not return true a fresh profile is created
        // in slot 0 and saved at once.
        if (SingletonMonoBehaviour<PlayerProfile>.Instance.LoadAndActivate(0) != true)
        {
            SingletonMonoBehaviour<PlayerProfile>.Instance.NewProfile(0);
            SingletonMonoBehaviour<PlayerProfile>.Instance.SaveImmediately();
        }
        else
        {
            Debug.Log("existing profile not found");
        }

        // Removes the child at index 3 of the buttons root, and because Destroy takes effect at
        // the end of the frame, childCount still includes it until then.
        Destroy(MainMenuButtonsRoot.transform.GetChild(3).gameObject);

        MenuButtonsDefault.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);

        // Without video, IsCompletedVideoPlayOnce is set here directly, since HandleVideo, which
        // sets it otherwise, never starts.
        if (UseVideoBackground)
        {
            VideoBackground.SetActive(true);
            VideoPlayerRef.Prepare();

            StartCoroutine(HandleVideo());
        }
        else
        {
            IsCompletedVideoPlayOnce = true;
            PhotoBackground.SetActive(true);
        }
    }

    /// <summary>
    /// Each half plays one player and, two frames later, rewinds and prepares the other. It then
    /// waits until frame + 1 reaches frameCount, which is the last frame, before swapping which
    /// renderer is visible.
    /// </summary>
    IEnumerator HandleVideo()
    {
        // The video player switch two video buffers indefinetely,
        // it cannot be looped because there is no way to know when the video is over
        while (true)
        {
            VideoPlayerRef.Play();
            IsCompletedVideoPlayOnce = true;

            VideoPlayerRef.targetMaterialRenderer.gameObject.SetActive(true);
            VideoPlayerRef2.targetMaterialRenderer.gameObject.SetActive(false);

            yield return null; // wait the frame 0 or it does not work

            VideoPlayerRef2.time = 0;
            VideoPlayerRef2.frame = -1;

            yield return null; // wait the frame 0 or it does not work

            VideoPlayerRef2.Prepare();

            // For example, a 300-frame clip leaves this loop once frame reaches 299.
            while (VideoPlayerRef.frame + 1 < (long)VideoPlayerRef.frameCount)
            {
                yield return null;
            }

            if (VideoPlayerRef.isPlaying)
            {
                Debug.Log("why is it still playing 1??");
            }

            VideoPlayerRef.targetMaterialRenderer.gameObject.SetActive(false);
            VideoPlayerRef2.targetMaterialRenderer.gameObject.SetActive(true);

            VideoPlayerRef2.Play();

            yield return null; // wait the frame 0 or it does not work

            VideoPlayerRef.time = 0;
            VideoPlayerRef.frame = -1;

            yield return null; // wait the frame 0 or it does not work

            VideoPlayerRef.Prepare();

            while (VideoPlayerRef2.frame + 1 < (long)VideoPlayerRef2.frameCount)
            {
                yield return null;
            }

            if (VideoPlayerRef2.isPlaying)
            {
                Debug.Log("why is it still playing 2??");
            }
        }
    }

    void Start()
    {
        SceneManager.SetActiveScene(this.gameObject.scene);

        if(SingletonMonoBehaviour<RichPresenceManager>.Instance != null)
        {
            SingletonMonoBehaviour<RichPresenceManager>.Instance.SetPresence(PresenceId.Menu, null);
        }
        
       SingletonMonoBehaviour<AudioManager>.Instance.PlayMusic(SingletonMonoBehaviour<AudioFiles>.Instance.MainMenuTrack, 0, true);

        MenuButtonsDefault.SetActive(true);
        MenuButtonsOnboard.SetActive(false);

        StartCoroutine(BootAnimation(MenuButtonsDefault));
    }

    /// <summary>
    /// Every child of the panel must carry a UIMenuButton with a Root RectTransform. The first pass
    /// pushes each Root down by ButtonsAnimationOffset. After one frame and 0.1 s, each button then
    /// gets a spring back to its start, delayed i * 0.1 s (button 2 starts 0.2 s later), with
    /// frequency and damping each scaled by a random 0.95 to 1.05.
    /// </summary>
    IEnumerator BootAnimation(GameObject panel)
    {
        for (int i = 0; i < panel.transform.childCount; i++)
        {
            var child = panel.transform.GetChild(i).GetComponent<UIMenuButton>();

            var pos = child.Root.GetComponent<RectTransform>().anchoredPosition;
            pos.y -= ButtonsAnimationOffset;
            child.Root.GetComponent<RectTransform>().anchoredPosition = pos;
        }

        yield return null;

        yield return new WaitForSeconds(0.1f);

        tDampedSpringMotionParams SpringParams = new tDampedSpringMotionParams();

        SpringUtils.CalcDampedSpringMotionParams(ref SpringParams, Time.deltaTime, ButtonsAnimationFrequency, ButtonsAnimationDamping);

        for (int i = 0; i < panel.transform.childCount; i++)
        {
            var child = panel.transform.GetChild(i).GetComponent<UIMenuButton>();

            var pos = child.Root.GetComponent<RectTransform>().anchoredPosition;

            float delayChild = i * 0.1f;
            StartCoroutine
                (
                    SingleButtonAnimation
                        (
                        child.Root.GetComponent<RectTransform>(),
                        pos.y,
                        pos.y + ButtonsAnimationOffset,
                        ButtonsAnimationFrequency * Random.Range(0.95f, 1.05f),
                        ButtonsAnimationDamping * Random.Range(0.95f, 1.05f),
                        delayChild
                        ));
        }

        if (IsFirstTime)
        {
            IsFirstTime = false;
            SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.GeometrySurvivor);
        }
    }

    /// <summary>
    /// Spring parameters are computed once from the deltaTime of the frame after the delay and
    /// reused every frame. The loop never ends, so the coroutine keeps writing anchoredPosition.y
    /// until it is stopped or this object is disabled or destroyed.
    /// </summary>
    IEnumerator SingleButtonAnimation(RectTransform transformer, float fromY, float toY, float frequency, float damping, float delay)
    {
        tDampedSpringMotionParams springParams = new tDampedSpringMotionParams();

        float Velocity = 0;
        transformer.anchoredPosition = new Vector2(transformer.anchoredPosition.x, fromY);

        yield return new WaitForSeconds(delay);

        SpringUtils.CalcDampedSpringMotionParams(ref springParams, Time.deltaTime, frequency, damping);

        float refPosition = fromY;

        while (true)
        {
            SpringUtils.UpdateDampedSpringMotion(ref refPosition, ref Velocity, toY, in springParams);

            transformer.anchoredPosition = new Vector2(transformer.anchoredPosition.x, refPosition);

            yield return null;
        }
    }

    /// <summary>
    /// Runs every frame over the live child list, clearing every flag and setting only the one at
    /// SelectedIndex, so an index outside the range leaves none selected.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < MainMenuButtonsRoot.transform.childCount; i++)
        {
            var child = MainMenuButtonsRoot.transform.GetChild(i).GetComponent<UIMenuButton>();
            child.IsSelected = false;

            if(i == SelectedIndex)
            {
                child.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// Returns to normal navigation and replays the boot animation, so the default panel's buttons
    /// are pushed down and sprung up again.
    /// </summary>
    public void OnProfileLoadAsyncComplete()
    {
        OnBoardState = OnBoardId.None;
        MenuButtonsDefault.SetActive(true);
        StartCoroutine(BootAnimation(MenuButtonsDefault));
    }

    public void OnButtonDown(HotkeyId id)
    {
        switch (OnBoardState)
        {
            // Any hotkey ends onboarding here: it plays the accept sound, hides the onboarding
            // buttons, then takes the same path as a finished profile load.
            case OnBoardId.WaitingToPressButton:
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

                    MenuButtonsOnboard.SetActive(false);
                    OnProfileLoadAsyncComplete();
                    break;
                }
            case OnBoardId.WaitingToLoadAsyncProfiles:
                {
                    break;
                }
            case OnBoardId.None:
            default:
                {
                    switch (id)
                    {
                        // Clamps at 0 and plays the move sound only when the index really changed:
                        // MoveUp at 0 goes to -1, is reset to 0 and stays silent.
                        case HotkeyId.MoveUp:
                            {
                                SelectedIndex--;
                                if (SelectedIndex < 0)
                                {
                                    SelectedIndex = 0;
                                }
                                else
                                {
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                                }

                                break;
                            }
                        case HotkeyId.MoveDown:
                            {
                                // Mirror of MoveUp at the top end: with 4 children, MoveDown at 3
                                // becomes 4, is clamped back to 3 and plays no sound.
                                SelectedIndex++;
                                if (SelectedIndex >= MainMenuButtonsRoot.transform.childCount)
                                {
                                    SelectedIndex = MainMenuButtonsRoot.transform.childCount - 1;
                                }
                                else
                                {
                                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectorMoveClip);
                                }
                                break;
                            }
                        case HotkeyId.MainActionButton:
                            {
                                SingletonMonoBehaviour<AudioManager>.Instance.PlaySfx(SingletonMonoBehaviour<AudioFiles>.Instance.UISelectAcceptClip);

                                // The accept sound has already played for any index, and indices
                                // outside 0 to 4 do nothing more; Application.Quit has no effect
                                // in the editor.
                                switch (SelectedIndex)
                                {
                                    case 0:
                                        {
                                            SingletonMonoBehaviour<ChooseShipMenu>.Instance.Show();
                                            

                                            break;
                                        }
                                    case 1:
                                        {
                                            SingletonMonoBehaviour<ShopMenu>.Instance.Show();

                                            break;
                                        }
                                    case 2:
                                        {
                                            SingletonMonoBehaviour<StatisticsMenu>.Instance.Show();

                                            break;
                                        }
                                    case 3:
                                        {
                                            SingletonMonoBehaviour<OptionsManager>.Instance.Show();

                                            break;
                                        }
                                    case 4:
                                        {
                                            Application.Quit();
                                            break;
                                        }
                                }

                                break;
                            }
                    }

                    break;
                }
        }
    }
}
