using TMPro;
using UnityEngine;

namespace Assets.SimpleLocalization.Scripts
{
    /// <summary>
    /// Shows a TextData on the TMP_Text of the same object: the localized string of Specs.TextKey,
    /// formatted with Specs.DynamicInfo, in the font of Specs.Font for the current language. It
    /// re-applies itself whenever the language changes, keeping an override or an appended text.
    /// </summary>
    public class LocalizeTextTMP : MonoBehaviour
    {
        public TextData Specs = new TextData();

        /// <summary>
        /// Cards and result rows switch it off before filling themselves in code, so a late Start
        /// does not overwrite their text.
        /// </summary>
        public bool LocalizeOnStart = true;

        TMP_Text _text;
        string _appendix = "";
        bool _overridden;
        string _overrideText;
        FontType _overrideFont;
        string _appliedLanguage;

        TMP_Text Text
        {
            get
            {
                if (_text == null) _text = GetComponent<TMP_Text>();
                return _text;
            }
        }

        void Awake()
        {
            // Kept from Awake to OnDestroy so that hidden screens are up to date when shown again.
            LocalizationManager.LocalizationChanged += Refresh;
        }

        void OnEnable()
        {
            // Catches a language change made before this object first woke up.
            if (_appliedLanguage != null && _appliedLanguage != LocalizationManager.Language) Refresh();
        }

        void Start()
        {
            if (LocalizeOnStart) Refresh();
        }

        void OnDestroy()
        {
            LocalizationManager.LocalizationChanged -= Refresh;
        }

        public void UpdateTextAndApply(TextData data)
        {
            Specs = data;
            _appendix = "";
            Localize();
        }

        /// <summary>
        /// Writes the localized Specs (plus any appended text) and the font of its type.
        /// </summary>
        public void Localize()
        {
            _overridden = false;
            if (Specs == null || string.IsNullOrEmpty(Specs.TextKey)) return;

            string text = LocalizationManager.Localize(Specs.TextKey);
            if (Specs.DynamicInfo != null && Specs.DynamicInfo.Length > 0) text = string.Format(text, Specs.DynamicInfo);
            Apply(text + _appendix, Specs.Font);
        }

        /// <summary>
        /// Raw, non-localized text (e.g. "3/5"). A language change later only swaps its font.
        /// </summary>
        public void OverrideText(string text, FontType font)
        {
            _overridden = true;
            _overrideText = text;
            _overrideFont = font;
            _appendix = "";
            Apply(text, font);
        }

        /// <summary>
        /// Adds text after the localized string; it stays through re-localizing until the next
        /// UpdateTextAndApply or Clear.
        /// </summary>
        public void AppendAdditionalText(string text)
        {
            _appendix += text;
            Text.text += text;
        }

        /// <summary>
        /// Empties the text and forgets Specs, so a language change keeps it empty.
        /// </summary>
        public void Clear()
        {
            Specs = new TextData();
            _appendix = "";
            _overridden = false;
            Text.text = "";
        }

        void Refresh()
        {
            if (_overridden) Apply(_overrideText, _overrideFont);
            else Localize();
        }

        void Apply(string text, FontType font)
        {
            Text.text = text;
            _appliedLanguage = LocalizationManager.Language;
            var controller = SingletonMonoBehaviour<LocalizationController>.Instance;
            if (controller == null) return;
            TMP_FontAsset fontAsset = controller.GetFontForCurrentLanguage(font);
            if (fontAsset != null) Text.font = fontAsset;
        }
    }
}
