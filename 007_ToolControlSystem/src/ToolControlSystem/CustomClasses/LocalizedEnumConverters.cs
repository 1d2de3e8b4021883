/*
 * Each class is LocalizedEnumConverter fixed to one enum type through its base constructor, which
 * gives a parameterless converter for that enum.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.CustomClasses
{
    /// <summary>
    /// A converter created from its type alone, with no arguments, still knows which enum it
    /// converts.
    /// </summary>
    public class DrawerSignatureCollectionModesLocalizedEnumConverter : LocalizedEnumConverter
    {
        public DrawerSignatureCollectionModesLocalizedEnumConverter() : base(typeof(DrawerSignatureCollectionModes))
        {
        }
    }

    public class ImageStorageOptionsLocalizedEnumConverter : LocalizedEnumConverter
    {
        public ImageStorageOptionsLocalizedEnumConverter() : base(typeof(ImageStorageOptions))
        {
        }
    }

    public class IssuedToolLockOutModeLocalizedEnumConverter : LocalizedEnumConverter
    {
        public IssuedToolLockOutModeLocalizedEnumConverter() : base(typeof(IssuedToolLockOutMode))
        {
        }
    }

    public class LanguagesLocalizedEnumConverter : LocalizedEnumConverter
    {
        public LanguagesLocalizedEnumConverter() : base(typeof(Languages))
        {
        }
    }
}
