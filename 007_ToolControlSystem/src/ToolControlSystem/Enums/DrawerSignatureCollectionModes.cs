/*
 * Modes numbered 0 to 4 implicitly from DrawerImage, so inserting a member shifts every later
 * value; DrawerSignatureCollectionModesLocalizedEnumConverter is its TypeConverter.
 */
using System.ComponentModel;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(DrawerSignatureCollectionModesLocalizedEnumConverter))]
    public enum DrawerSignatureCollectionModes
    {
        DrawerImage = 0,
        Absent,
        Present,
        EmptyPallets,
        ApplyUpdateSignature,
    }
}
