// The boot scene (build index 0): GameBoot and everything that must outlive the Menu and Game scenes.
using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using StandIn;
using TMPro;
using Unity.Physics.Authoring;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds the persistent objects of the boot scene in a fixed order. Objects whose Awake reads
/// another object's state must come after that object.
/// </summary>
public static class BootScene
{
    /// <summary>Placeholder clip lengths in seconds, one per clip field of AudioFiles.</summary>
    static readonly (string field, float seconds)[] Clips =
    {
        ("MainMenuTrack", 150f), ("ShopTrack", 90f), ("UISelectorMoveClip", 0.15f), ("UISelectAcceptClip", 0.3f),
        ("UIErrorClip", 0.3f), ("GeometrySurvivor", 1.5f), ("EnemyShipDestroyed", 0.4f), ("PlayerShipDestroyed", 1.2f),
        ("PlayerShipHit", 0.4f), ("GameOver", 3f), ("Victory", 4f), ("GameOverVO", 1.5f), ("WarningVO", 1.5f),
        ("CriticalVO", 1.5f), ("LevelUp", 1f), ("LevelUpEnd", 0.6f), ("AcquireMutation", 1.2f), ("AcquireMutationEnd", 0.6f),
    };

    public static void Build()
    {
        var boot = Comp<GameBoot>("GameBoot");
        // The renderer data is handed a freshly created KawaseBlur instance, so every Build call
        // makes its own feature object.
        boot.RenderPipelineDataRef = Art.RendererData("URP_Renderer", ScriptableObject.CreateInstance<KawaseBlur>());
        Comp<SceneLoader>("SceneLoader");

        var loading = Comp<LoadingManager>("LoadingManager");
        // The fade screen sits on its own canvas with sorting order 100. The debug canvas (200)
        // therefore draws above it, so stats stay readable during a fade.
        var fade = global::Build.Ui("FadeScreen", NewCanvas("LoadingCanvas", 100)).Add<RawImage>();
        fade.color = Color.black;
        loading.FadeScreen = fade;

        // Before GameSettings: its Awake sets English unless the saved options name a language.
        Localization();
        Comp<GameSettings>("GameSettings");
        Comp<TimeController>("TimeController");
        Sounds();

        var pads = Comp<GamepadManager>("GamepadManager");
        // The keyboard-and-pad input is the only entry, so the manager never sees any other
        // gamepad implementation.
        pads.AvailableGamepads = new GamepadInput[] { Comp<InputSystemGamepad>("KeyboardAndPad", pads.transform) };

        var profile = Comp<PlayerProfile>("PlayerProfile");
        profile.ShopDataRef = ShopContent.Data();
        // The string must match a field name on PlayerProfile. Renaming that field leaves the ship
        // prefabs unset without a compile error.
        profile.Set("_subShipPrefabs", Ships.Prefabs());

        Cameras();
        var bloom = Comp<BloomController>("BloomController");
        // The UI volume gets intensity 1.5 and the game volume 1. Both live under the controller
        // so they persist with it.
        bloom.Set("_bloomUI", BloomVolume("Bloom_UI", 1.5f, bloom.transform)).Set("_bloomGame", BloomVolume("Bloom_Game", 1f, bloom.transform));

        var stats = Comp<DebugStats>("DebugStats");
        stats.StatsText = global::Build.Ui("StatsText", NewCanvas("DebugCanvas", 200)).Add<TextMeshProUGUI>();
        stats.StatsText.gameObject.SetActive(false); // F11 shows it

        var ecs = Comp<ECSManager>("ECSManager");
        // The filters come from the categories the baked content uses (host/Categories.cs); the area-damage
        // queries act as a weapon.
        ecs.PlayerShip_BelongsTo = Categories.Tags(Categories.Player);
        ecs.PlayerShip_CollidesWith = Categories.Tags(Categories.PlayerCollidesWith);
        ecs.PlayerShipPhased_BelongsTo = Categories.Tags(Categories.PlayerPhased);
        ecs.PlayerShipPhased_CollidesWith = Categories.Tags(Categories.PlayerPhasedCollidesWith);
        // Filtering these queries as Weapon against Enemy makes them hit every enemy ship and
        // nothing on the player side.
        ecs.AllEnemyShipsCollision_BelongsTo = Categories.Tags(Categories.Weapon);
        ecs.AllEnemyShipsCollision_CollidesWith = Categories.Tags(Categories.Enemy);

        // Persistent too: ECSFragmentManagerSystem reads it every frame once ECSManager has started (menu included).
        var fragments = Comp<FragmentSpawnManager>("FragmentSpawnManager");
        fragments.HighQualityFragments = new FragmentSpawnManager.FragmentQualitySettingsData();
        // The high-quality settings keep the type's defaults. Only the low-quality caps are tuned
        // here: 4 fragments a frame and a pool of 40, with medium detail from 20 and low from 30.
        fragments.LowQualityFragments = new FragmentSpawnManager.FragmentQualitySettingsData { MaxFrameFragments = 4, MaxPool = 40, MediumFragmentsBeginsAfter = 20, LowFragmentsBeginsAfter = 30 };

        Pools.Build(global::Build.Go("Pools").transform);
        EcsContent.BuildSubScene();
    }

    /// <summary>
    /// Each call creates a new GameObject, so calling it twice with one name gives two distinct
    /// objects.
    /// </summary>
    static T Comp<T>(string name, Transform parent = null) where T : Component => global::Build.Go(name, parent).Add<T>();

    /// <summary>
    /// A higher sortingOrder draws on top: loading is 100 and debug is 200.
    /// </summary>
    static Transform NewCanvas(string name, int order)
    {
        var canvas = Comp<Canvas>(name);
        canvas.sortingOrder = order;
        return canvas.transform;
    }

    static void Localization()
    {
        var loc = Comp<LocalizationController>("LocalizationController");
        var fonts = new List<LocalizationController.LanguageFonts>();
        // There is one entry per SupportedLanguages value, so a new language gets its three fonts
        // without touching this code.
        foreach (SupportedLanguages lang in Enum.GetValues(typeof(SupportedLanguages)))
        {
            fonts.Add(new LocalizationController.LanguageFonts
            {
                Language = lang, Primary = Font(lang, FontType.Primary), Secondary = Font(lang, FontType.Secondary), Header = Font(lang, FontType.Header),
            });
        }
        loc.Set("_fonts", fonts);
    }

    static TMP_FontAsset Font(SupportedLanguages lang, FontType type)
    {
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        // The asset name is the language and the font type joined by an underscore, for example
        // "English_Header".
        font.name = lang + "_" + type;
        return font;
    }

    static void Sounds()
    {
        var audio = Comp<AudioManager>("AudioManager");
        AudioSource Source(string name)
        {
            var s = Comp<AudioSource>(name, audio.transform);
            s.playOnAwake = false;
            return s;
        }
        audio.MusicSource = Source("Music");
        // A 22000 Hz cutoff sits at the top of human hearing, so the music starts effectively
        // unfiltered. The 800 Hz target below is the muffled setting.
        audio.MusicSource.gameObject.Add<AudioLowPassFilter>().cutoffFrequency = 22000f;
        audio.OneOffSource = Source("Sfx");
        audio.ShopMusic = Source("ShopMusic");
        audio.TargetCutoffLowPassFilter = 800f; // invented: the muffled music behind the upgrade screen

        var files = Comp<AudioFiles>("AudioFiles");
        foreach (var (field, seconds) in Clips)
        {
            // GetField finds only public instance fields. A Clips name that doesn't match one
            // gives null, and SetValue then throws.
            FieldInfo f = typeof(AudioFiles).GetField(field);
            var clip = Art.Clip(field, seconds);
            // An array field receives a one-element array holding the clip, and any other field
            // receives the clip itself.
            f.SetValue(files, f.FieldType.IsArray ? new[] { clip } : (object)clip);
        }
        // SoundFXData is not public, so it is created through Activator with nonPublic true and
        // filled by member name.
        Type data = typeof(AudioFiles).GetNestedType("SoundFXData", BindingFlags.NonPublic);
        var entries = new List<object>();
        // Only these three UI ids get clip entries. Other SoundFxId values have no entry here.
        foreach (var (id, clip) in new[] { (SoundFxId.UISelectorMove, files.UISelectorMoveClip), (SoundFxId.UISelectorAccept, files.UISelectAcceptClip), (SoundFxId.UIError, files.UIErrorClip) })
            entries.Add(Activator.CreateInstance(data, true).Set("Id", id).Set("AudioClips", clip));
        files.Set("SoundClips", entries);

        var sfx = Comp<SoundFXEngine>("SoundFXEngine");
        sfx.Prefab = global::Build.Prefab("PooledAudioSource");
        sfx.Prefab.Add<AudioSource>().playOnAwake = false;
        sfx.PoolSize = 64; // invented: enough voices for the busiest waves
        sfx.ShipDeathSfx1 = new SoundFXEngineAudioClipData { Clips = files.EnemyShipDestroyed, MinPitch = 0.9f, MaxPitch = 1.1f, ShootVolumeAdjuster = 0.5f, MinimumTimeForNextPlay = 0.05f };
    }

    static void Cameras()
    {
        var manager = Comp<WorldCameraManager>("WorldCameraManager");
        var camera = Comp<Camera>("Main Camera", manager.transform);
        camera.gameObject.Add<CinemachineBrain>();
        camera.gameObject.Add<UniversalAdditionalCameraData>();
        manager.CameraRef = camera;
        // Priority 20 beats 10, which is why the steady camera wins when both are active.
        manager.VCam_Steady = VCam("VCam_Steady", 20, manager.transform);
        manager.VCam_Following = VCam("VCam_Following", 10, manager.transform);
        // Only the following camera gets a framing transposer body.
        manager.VCam_Following.gameObject.Add<CinemachineFramingTransposer>();
    }

    /// <summary>A virtual camera with shake noise, off until a scene turns it on (the steady one wins when both are on).</summary>
    static CinemachineVirtualCamera VCam(string name, int priority, Transform parent)
    {
        var vcam = Comp<CinemachineVirtualCamera>(name, parent);
        vcam.Priority = priority;
        vcam.gameObject.Add<CinemachineBasicMultiChannelPerlin>();
        // The camera is built inactive, so the brain has no live virtual camera until a scene
        // enables one.
        vcam.gameObject.SetActive(false);
        return vcam;
    }

    static Volume BloomVolume(string name, float intensity, Transform parent)
    {
        var volume = Comp<Volume>(name, parent);
        volume.sharedProfile = Art.BloomProfile(name, intensity);
        return volume;
    }
}
