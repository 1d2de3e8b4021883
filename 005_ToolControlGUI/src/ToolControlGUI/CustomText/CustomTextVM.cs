/*
 * Wraps one WcfCustomText for editing in a single language: the selected culture's two-letter
 * name, or the default language when none is selected. Until Text changes, GetResult returns the
 * original object; after that it builds a new, non-localized text.
 */
using System.Collections.Generic;
using System.Globalization;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.CustomText
{
    //  Edits a text kept in each language: the user edits it in the client's language (its two-letter name, a column of the CustomText table)
    public class CustomTextVM : NotifyPropertyChangedBase
    {
        private readonly WcfCustomText mOriginal;
        private readonly string mLanguage;
        private string mText;
        private bool mIsEdited;

        public CustomTextVM(WcfCustomText text, string label, IDisplayManagerInfo info, bool isReadOnly, int maxLength)
        {
            mOriginal = text ?? new WcfCustomText();
            // A culture such as de-DE gives "de".
            mLanguage = string.IsNullOrEmpty(info.SelectedLanguage) ? WcfCustomText.DEFAULT_LANGUAGE : new CultureInfo(info.SelectedLanguage).TwoLetterISOLanguageName;
            Label = label;
            IsReadOnly = isReadOnly;
            MaxLength = maxLength;
            mText = text?.ToString() ?? string.Empty;
        }

        public string Label { get; }
        public bool IsReadOnly { get; }
        public int MaxLength { get; }

        public string Text
        {
            get => mText;
            set
            {
                if (mText != value)
                {
                    mText = value;
                    // Stays set even if the user types the original text back, so GetResult still
                    // builds a new object.
                    mIsEdited = true;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }

        public WcfCustomText GetResult()
        {
            if (!mIsEdited)
            {
                return mOriginal;
            }
            // A localized original contributes none of its texts; otherwise all are copied. For
            // example, original fr=x and de=y, language de and edited text z give fr=x and de=z,
            // plus a default-language entry of z if none existed.
            var texts = mOriginal.Localized ? new Dictionary<string, string>() : new Dictionary<string, string>(mOriginal.Texts ?? new Dictionary<string, string>());
            texts[mLanguage] = mText;
            if (!texts.ContainsKey(WcfCustomText.DEFAULT_LANGUAGE))
            {
                texts[WcfCustomText.DEFAULT_LANGUAGE] = mText;
            }
            return new WcfCustomText { Id = mOriginal.Id, Localized = false, Texts = texts };
        }
    }
}
