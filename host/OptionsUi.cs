// The options screen (OptionsManager and its rows), shared by the Menu scene and the Game scene's pause menu,
// and the small UI pieces the scene builders share.
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class OptionsUi
{
    /// <summary>An OptionsManager with its hidden screen under canvas: rows in the order the player scrolls them
    /// (more than the 8 visible, so the panel scrolls).</summary>
    public static OptionsManager Build(Transform canvas)
    {
        var options = global::Build.Ui("OptionsManager", canvas).Add<OptionsManager>();
        var root = UiParts.Screen(options.transform, "OptionsScreen");
        UiParts.Text(root.transform, "Header", "Menu.Options", FontType.Header);
        var panel = global::Build.Ui("Panel", root.transform);
        panel.Add<VerticalLayoutGroup>().spacing = -10f; // rows overlap by 10 of their 60 units: one scroll step is 50

        string[] offOn = { "Options.Off", "Options.On" };
        options.Set("_language", Row<UIOptions_Carousel_StringWithFontChoices>(panel, "Language", false))
            .Set("_music", Row<UIOptions_Slider>(panel, "Music", true))
            .Set("_sfx", Row<UIOptions_Slider>(panel, "Sound", true))
            .Set("_resolution", Row<UIOptions_Carousel_StringChoices>(panel, "Resolution", false))
            .Set("_refreshRate", Row<UIOptions_Carousel_StringChoices>(panel, "RefreshRate", false))
            .Set("_displayMode", Choices(panel, "DisplayMode", false, "Options.ExclusiveFullScreen", "Options.FullScreenWindow", "Options.MaximizedWindow", "Options.Windowed"))
            .Set("_vSync", Choices(panel, "VSync", false, offOn))
            .Set("_antialiasing", Choices(panel, "Antialiasing", false, "Options.AA.None", "Options.AA.FXAA", "Options.AA.SMAA", "Options.AA.TAA"))
            .Set("_bloom", Choices(panel, "Bloom", true, offOn))
            .Set("_screenShake", Choices(panel, "ScreenShake", true, offOn))
            .Set("_distortion", Choices(panel, "Distortion", true, offOn))
            .Set("_zoom", Choices(panel, "CameraZoom", true, "Options.Zoom.Near", "Options.Zoom.Normal", "Options.Zoom.Far"))
            .Set("_switchSpecialButton", Row<UIOptions_Button>(panel, "SwitchController", false))
            .Set("_root", root).Set("_panel", panel.transform)
            .Set("ConsoleButtons", UiParts.Text(root.transform, "ConsoleButtons"));
        return options;
    }

    /// <summary>A row: background (its height is the scroll step), highlight, label and the value part of T.</summary>
    static T Row<T>(GameObject panel, string key, bool autoConfirm) where T : UIHorizontalOptions
    {
        var row = global::Build.Ui(key, panel.transform).Add<T>();
        var background = UiParts.Image(row.transform, "Background", "OptionRow");
        background.rectTransform.sizeDelta = new Vector2(900f, 60f);
        var highlight = UiParts.Image(row.transform, "Highlight", "OptionRowSelected");
        UiParts.Text(row.transform, "Label", "Options." + key);
        row.Set("Selected", new[] { highlight.gameObject }).Set("Unselected", new[] { background.gameObject });
        row.AutoConfirmWhenMoveLeftRight = autoConfirm;
        switch (row)
        {
            case UIOptions_Slider slider:
                var s = global::Build.Ui("Slider", row.transform).Add<Slider>();
                s.maxValue = 10f; // the options keep volumes as steps 0..10 (GameSettings.AudioData)
                s.wholeNumbers = true;
                slider._step = 1f;
                slider._stepMax = 10f;
                slider.Set("_slider", s);
                break;
            case UIOptions_Carousel_StringChoices _:
            case UIOptions_Carousel_StringWithFontChoices _:
                row.Set("_currentChoice", UiParts.Text(row.transform, "Value"));
                break;
        }
        return row;
    }

    static UIOptions_Carousel_LocalizedChoices Choices(GameObject panel, string key, bool autoConfirm, params string[] choices)
    {
        var row = Row<UIOptions_Carousel_LocalizedChoices>(panel, key, autoConfirm);
        return row.Set("_choices", new List<TextData>(System.Array.ConvertAll(choices, c => new TextData(c, FontType.Secondary))))
            .Set("_currentChoice", UiParts.Localized(row.transform, "Value"));
    }
}

/// <summary>UI pieces for the scene builders: texts (localized when given a key), images and fading screens.</summary>
public static class UiParts
{
    public static TextMeshProUGUI Text(Transform parent, string name, string key = null, FontType font = FontType.Primary)
    {
        var text = global::Build.Ui(name, parent).Add<TextMeshProUGUI>();
        if (key != null) text.gameObject.Add<LocalizeTextTMP>().Specs = new TextData(key, font);
        return text;
    }

    /// <summary>A text that code fills through its LocalizeTextTMP.</summary>
    public static LocalizeTextTMP Localized(Transform parent, string name, string key = null, FontType font = FontType.Secondary)
    {
        var text = global::Build.Ui(name, parent).Add<TextMeshProUGUI>().gameObject.Add<LocalizeTextTMP>();
        text.Specs = new TextData(key, font);
        return text;
    }

    public static Image Image(Transform parent, string name, string sprite, float fill = 1f)
    {
        var image = global::Build.Ui(name, parent).Add<Image>();
        if (sprite != null) image.sprite = StandIn.Art.Sprite(sprite);
        image.fillAmount = fill;
        return image;
    }

    /// <summary>A hidden screen that fades and grows in when shown (UIScreenFader on its root).</summary>
    public static GameObject Screen(Transform parent, string name)
    {
        var root = global::Build.Ui(name, parent);
        var fader = root.Add<UIScreenFader>();
        fader.FadeInFromScale = fader.FadeOutToScale = 0.95f;
        fader.FadeInLength = 0.25f;
        fader.FadeOutLength = 0.2f;
        root.SetActive(false);
        return root;
    }

    /// <summary>Level dots: each has an empty image (child 0) and two filled ones (children 1 and 2) that code shows.</summary>
    public static Transform Dots(Transform parent, string name, int count)
    {
        var dots = global::Build.Ui(name, parent).transform;
        for (int i = 0; i < count; i++)
        {
            var dot = global::Build.Ui("Dot" + i, dots).transform;
            Image(dot, "Empty", "DotEmpty");
            Image(dot, "Filled", "DotFilled").gameObject.SetActive(false);
            Image(dot, "FilledSelected", "DotFilledSelected").gameObject.SetActive(false);
        }
        return dots;
    }
}
