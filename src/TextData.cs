using System;

/// <summary>
/// What a localized text shows: the table key, the font type, and the string.Format arguments for
/// the key's placeholders ({0}, {1}, ...). LocalizeTextTMP applies it.
/// </summary>
[Serializable]
public class TextData
{
    public string TextKey;

    public FontType Font;

    /// <summary>
    /// Filled in code just before localizing (numbers of an upgrade, statistics); never saved.
    /// </summary>
    [NonSerialized]
    public object[] DynamicInfo;

    /// <summary>
    /// For serialized use (scene fields and lists).
    /// </summary>
    public TextData()
    {
    }

    public TextData(string textKey, FontType font)
    {
        TextKey = textKey;
        Font = font;
    }
}
