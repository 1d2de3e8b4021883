/*
 * Gives each language its two-letter culture code with one switch on the enum.
 */
namespace ToolControlSystem.Enums
{
    public static class LanguagesExtensions
    {
        /// <summary>
        /// Two-letter culture name of a language (the language columns of CustomText and EventLogActions)
        /// </summary>
        public static string ToCultureString(this Languages language)
        {
            switch (language)
            {
                case Languages.Italian:
                    return "it";
                case Languages.French:
                    return "fr";
                case Languages.Spanish:
                    return "es";
                case Languages.German:
                    return "de";
                case Languages.Portuguese:
                    return "pt";
                case Languages.Chinese:
                    return "zh";
                case Languages.Korean:
                    return "ko";
                case Languages.Japanese:
                    return "ja";
                // English and any value with no case here both get "en", so a language without its
                // own branch is stored as English.
                default:
                    return "en";
            }
        }
    }
}
