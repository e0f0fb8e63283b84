using System;
using System.Collections.Generic;
using Assets.SimpleLocalization.Scripts;
using TMPro;
using UnityEngine;

/// <summary>
/// Reads the localization table, switches the language (LocalizationManager.Language holds the
/// SupportedLanguages name, e.g. "EL") and hands out the font of each FontType per language. The
/// GLW_* fields hold the keys of common words used by code (button prompts, labels).
/// </summary>
public class LocalizationController : SingletonMonoBehaviour<LocalizationController>
{
    [Serializable]
    public class LanguageFonts
    {
        public SupportedLanguages Language;
        public TMP_FontAsset Primary;
        public TMP_FontAsset Secondary;
        public TMP_FontAsset Header;
    }

    /// <summary>
    /// Keys of common words; the defaults match the rows "GLW.*" of Localization.csv.
    /// </summary>
    [Header("Common words")]
    public TextData GLW_Apply = new TextData("GLW.Apply", FontType.Primary);
    public TextData GLW_Back = new TextData("GLW.Back", FontType.Primary);
    public TextData GLW_Bomb = new TextData("GLW.Bomb", FontType.Primary);
    public TextData GLW_Choose = new TextData("GLW.Choose", FontType.Primary);
    public TextData GLW_Continue = new TextData("GLW.Continue", FontType.Primary);
    public TextData GLW_Credits = new TextData("GLW.Credits", FontType.Primary);
    public TextData GLW_Evolution = new TextData("GLW.Evolution", FontType.Primary);
    public TextData GLW_Level = new TextData("GLW.Level", FontType.Primary);
    public TextData GLW_New = new TextData("GLW.New", FontType.Primary);
    public TextData GLW_None = new TextData("GLW.None", FontType.Primary);
    public TextData GLW_RefundAll = new TextData("GLW.RefundAll", FontType.Primary);
    public TextData GLW_Reroll = new TextData("GLW.Reroll", FontType.Primary);
    public TextData GLW_Upgrade = new TextData("GLW.Upgrade", FontType.Primary);

    /// <summary>
    /// One entry per language; a language without an entry (or without that font) uses the first
    /// entry's font.
    /// </summary>
    [SerializeField]
    private List<LanguageFonts> _fonts = new List<LanguageFonts>();

    protected override void Awake()
    {
        base.Awake();
        LocalizationManager.Read();

        // English by default. A language the player chose is applied by GameSettings once the
        // camera exists (OnAfterLoad), so it is not overwritten here if that already happened.
        var settings = SingletonMonoBehaviour<GameSettings>.Instance;
        if (settings == null || settings.Options == null || !settings.Options.UserHasChangeLanguage)
        {
            SetLocalization(SupportedLanguages.EN);
        }
    }

    public void SetLocalization(SupportedLanguages language)
    {
        // The setter raises LocalizationManager.LocalizationChanged.
        LocalizationManager.Language = language.ToString();
    }

    public TMP_FontAsset GetFontForCurrentLanguage(FontType font)
    {
        SupportedLanguages language;
        if (!Enum.TryParse(LocalizationManager.Language, true, out language)) language = SupportedLanguages.EN;
        return GetFont(language, font);
    }

    public TMP_FontAsset GetFont(SupportedLanguages language, FontType font)
    {
        if (_fonts.Count == 0) return null;
        LanguageFonts entry = _fonts.Find(f => f.Language == language);
        TMP_FontAsset asset = entry != null ? Pick(entry, font) : null;
        return asset != null ? asset : Pick(_fonts[0], font);
    }

    static TMP_FontAsset Pick(LanguageFonts entry, FontType font)
    {
        switch (font)
        {
            case FontType.Secondary: return entry.Secondary;
            case FontType.Header: return entry.Header;
            default: return entry.Primary;
        }
    }
}
