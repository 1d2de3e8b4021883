/*
 * Holds one text per language as a serializable contract and resolves which one to show. One
 * constructor stores a resource key under "en" and sets Localized; another stores a literal under
 * both the current UI language and "en". ToString looks the key up in a resource manager when the
 * text is localized. Otherwise it picks the current language's text, with "en" as fallback.
 * TextEqual compares two objects language by language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Text in each language (keyed by two-letter language name, the columns of the CustomText table).
    /// When Localized, Texts["en"] holds the resource key (GUIStrings by default) and the text comes from the resources.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfCustomText : ILoggable
    {
        public const string DEFAULT_LANGUAGE = "en";

        /// <summary>
        /// Not a data member and marked NonSerialized, so a received copy has it null and ToString
        /// falls back to GUIStrings.ResourceManager.
        /// </summary>
        [NonSerialized]
        private ResourceManager mResourceManager;

        public WcfCustomText()
        {
        }

        public WcfCustomText(ResourceManager resourceManager, string resourceKey)
        {
            mResourceManager = resourceManager;
            Localized = true;
            Texts = new Dictionary<string, string> { { DEFAULT_LANGUAGE, resourceKey } };
        }

        public WcfCustomText(string text)
        {
            Texts = new Dictionary<string, string> { { CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, text } };
            // With a German UI, the text "Box" gives {de: Box, en: Box}; with an English UI the
            // single "en" entry already exists and nothing is added.
            if (!Texts.ContainsKey(DEFAULT_LANGUAGE))
            {
                Texts.Add(DEFAULT_LANGUAGE, text);
            }
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool Localized { get; set; }

        [DataMember]
        public Dictionary<string, string> Texts { get; set; } = new Dictionary<string, string>();

        public override string ToString()
        {
            Texts.TryGetValue(DEFAULT_LANGUAGE, out string defaultText);
            if (Localized)
            {
                // A resource key that is not found yields the key itself; with no "en" entry the
                // empty key is looked up, and the result can be null.
                return (mResourceManager ?? GUIStrings.ResourceManager).GetString(defaultText ?? string.Empty) ?? defaultText;
            }
            // When the current language's entry is missing or empty, the "en" text is returned,
            // which is null if that entry is missing too.
            return Texts.TryGetValue(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, out string text) && !string.IsNullOrEmpty(text)
                ? text
                : defaultText;
        }

        /// <summary>
        /// Same localization and the same text in every language (a language left empty counts as not given)
        /// </summary>
        public bool TextEqual(WcfCustomText other)
        {
            if (other == null || Localized != other.Localized)
            {
                return false;
            }
            var languages = (Texts?.Keys ?? Enumerable.Empty<string>()).Union(other.Texts?.Keys ?? Enumerable.Empty<string>());
            // Missing and empty texts both count as null, so {en: A, de: ""} equals {en: A}; a
            // null Texts on either side acts as no languages.
            return languages.All(language => Text(language) == other.Text(language));
        }

        private string Text(string language)
        {
            return Texts != null && Texts.TryGetValue(language, out var text) && !string.IsNullOrEmpty(text) ? text : null;
        }

        public string LogInfo()
        {
            return $"{nameof(Id)} = {Id}; {nameof(Localized)} = {Localized}; " + string.Join(", ", Texts.Select(t => $"{t.Key}: {t.Value}"));
        }
    }
}
