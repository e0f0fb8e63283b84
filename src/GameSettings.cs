/*
 * Holds the player's options as a RootData tree of serializable classes whose fields carry
 * AbstractStorageField. Awake loads this tree from a binary file under the persistent data path,
 * and Save writes it back. When the file is absent, Load creates and saves defaults; it then
 * applies vSync at once and starts OnAfterLoad. OnAfterLoad waits for the world camera to exist
 * before applying antialiasing and the chosen language. Hotkey lookups search the stored keyboard
 * bindings by action id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

using UnityEngine.SceneManagement;

using UnityEngine.InputSystem;

using UnityEngine.Rendering.Universal;

public class GameSettings : SingletonMonoBehaviour<GameSettings>
{
    [Serializable]
    public class HotkeyData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public HotkeyId ActionId;

        [AbstractStorageField]
        public KeyCode KeyboardKey;

        [AbstractStorageField]
        public KeyCode SecondaryKey;
    }

    [Serializable]
    public class RootData : IAbstractStorageDataClass
    {
       
        [AbstractStorageField]
        public SupportedLanguages Language;

        [AbstractStorageField]
        public bool UserHasChangeLanguage;

        [AbstractStorageField]
        public GameplayData Gameplay = new GameplayData();

        [AbstractStorageField]
        public AudioData Audio = new AudioData();

        [AbstractStorageField]
        public GraphicsData Graphics = new GraphicsData();

        [AbstractStorageField]
        public List<HotkeyData> KeyboardHotkeys = new List<HotkeyData>();


        public float JoystickDeadZoneThreshold = 0.3f;

        [AbstractStorageField]
        public ToggleOption Rumble = ToggleOption.On;
    }


    [Serializable]
    public class AudioData : IAbstractStorageDataClass
    {
        //the actual volume value is divided by 10
        [AbstractStorageField]
        public float MusicVolumeStep = 10;
        /// <summary>
        /// The default step of 10 gives a volume of 1.0, and a step of 4 gives 0.4.
        /// </summary>
        [AbstractStorageField]
        public float MusicVolume { get { return MusicVolumeStep / 10; } }


        [AbstractStorageField]
        public float SoundVolumeStep = 6;
        /// <summary>
        /// The default step of 6 gives 0.6, so sound starts quieter than music and voice.
        /// </summary>
        [AbstractStorageField]
        public float SoundVolume { get { return SoundVolumeStep / 10; } }

        [AbstractStorageField]
        public float VoiceStep = 10;
        [AbstractStorageField]
        public float Voice { get { return VoiceStep / 10; } }
    }

    [Serializable]
    public class GameplayData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public CameraZoomLevel CameraZoom;

        [AbstractStorageField]
        public bool InstantExplorationText = false;

        [AbstractStorageField]
        public float CreatureMovementAnimationSpeed = 6;

        [AbstractStorageField]
        public float CreatureMovementDelayAtStepCompleted = 0.01f;

        [AbstractStorageField]
        public bool AutoChangeCharacters = true;

        /// <summary>
        /// Range only shapes the Inspector slider; values loaded from the file are not clamped by
        /// it.
        /// </summary>
        [AbstractStorageField]
        [Range(0, 1)]
        public float ShadowAlpha = 0.2f;

        [AbstractStorageField]
        public float ZoomSpeed = 0.5f;

        [AbstractStorageField]
        public float DelayBeforeTileInfo = 0.5f;
    }

    [Serializable]
    public class GraphicsData : IAbstractStorageDataClass
    {
        [AbstractStorageField]
        public int TextureQuality = 0;

        [AbstractStorageField]
        public int MobileUIButtonSize;

        [AbstractStorageField]
        public int MobileUICameraZoom;

        [AbstractStorageField]
        public UnityEngine.Rendering.Universal.AntialiasingMode Antialiasing;

        [AbstractStorageField]
        public ToggleOption Bloom = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption ScreenShake = ToggleOption.On;

        [AbstractStorageField]
        public ToggleOption Distortion = ToggleOption.On;


        [AbstractStorageField]
        public float JoystickDeadZoneThreshold = 0.3f;


        /// <summary>
        /// Copied into QualitySettings.vSyncCount on each Load; a value of 1 syncs to every
        /// vertical blank.
        /// </summary>
        [AbstractStorageField]
        public int VSyncCount = 1;
    }


    //---------      


    [HideInInspector]
    public RootData Options;

    protected override void Awake()
    {
        base.Awake();
        Load();
    }

    public void Load()
    {
        // Stays true unless a settings file exists, so a first run writes the defaults straight
        // away.
        bool createOptions = true;
        if (System.IO.File.Exists(GetSaveFilePath()))
        {
            byte[] loadSerialized = System.IO.File.ReadAllBytes(GetSaveFilePath());
            // The result from AbstractStorage is cast with as, so the file must hold a RootData.
            Options = AbstractStorage.Load(loadSerialized) as RootData;

            createOptions = false;
        }

       

        if(createOptions)
        {
            Options = new RootData();
            Save();
        }

        // Applied during Load, not only when options change, so a saved vSync value takes effect
        // at startup.
        QualitySettings.vSyncCount = Options.Graphics.VSyncCount;

        if (GameBoot.IsRunningOnLastGenHardware())
        {
            // This change is made in memory only and reaches the file the next time Save is
            // called.
            Options.Graphics.Distortion = ToggleOption.Off;
        }


        StartCoroutine(OnAfterLoad());
    }

    IEnumerator OnAfterLoad()
    {
        // Polls once per frame with no limit, because the camera manager may not exist yet when
        // Awake runs.
        while (SingletonMonoBehaviour<WorldCameraManager>.Instance == null)
        {
            yield return null;
        }


        // this is not a global setting, need the pipeline set
        var cameraData = SingletonMonoBehaviour<WorldCameraManager>.Instance.CameraRef.gameObject.GetComponent<UniversalAdditionalCameraData>();
        // The antialiasing mode comes from the settings, while its quality is always set to High.
        cameraData.antialiasing = Options.Graphics.Antialiasing;
        cameraData.antialiasingQuality = AntialiasingQuality.High;

        // The language is pushed only after the player has picked one; otherwise the localization
        // controller keeps its own choice.
        if (SingletonMonoBehaviour<GameSettings>.Instance.Options.UserHasChangeLanguage)
        {
            SingletonMonoBehaviour<LocalizationController>.Instance.SetLocalization(SingletonMonoBehaviour<GameSettings>.Instance.Options.Language);
        }
    }

    public void Save()
    {
        AbstractStorage SaveState = new AbstractStorage(Options);
        SaveState.Save(GetSaveFilePath());
    }

    public static string GetSaveFilePath()
    {
        // Resolves to optionSettings.bin inside Application.persistentDataPath, the per-user
        // writable folder Unity provides on each platform.
        string saveFile = "optionSettings" + ".bin";
        saveFile = System.IO.Path.Combine(Application.persistentDataPath, saveFile);
        return saveFile;
    }


    public KeyCode GetActionKey(HotkeyId id)
    {
        // Linear search: if one action has several entries the first one wins, and an action with
        // no entry gives KeyCode.None.
        for (int i = 0; i < Options.KeyboardHotkeys.Count; i++)
        {
            if (id == Options.KeyboardHotkeys[i].ActionId)
            {
                return Options.KeyboardHotkeys[i].KeyboardKey;
            }
        }
        return KeyCode.None;
    }

    public string GetActionKeyText(HotkeyId id)
    {
        // The KeyCode name is passed through OptionsManager.AddSpaceAfterCapitalLetter for
        // display; an unbound action yields the name None.
        return OptionsManager.AddSpaceAfterCapitalLetter(GetActionKey(id).ToString());
    }
}
