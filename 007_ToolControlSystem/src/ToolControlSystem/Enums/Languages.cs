/*
 * Languages numbered from English = 0 to Japanese = 8, so English is the default value;
 * LanguagesLocalizedEnumConverter is the TypeConverter.
 */
using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LanguagesLocalizedEnumConverter))]
    public enum Languages
    {
        English = 0,
        Italian,
        French,
        Spanish,
        German,
        Portuguese,
        Chinese,
        Korean,
        Japanese,
    }
}
