/*
 * Flags for when images are stored: Close is 1, Open is 2, Both is their union 3 and Neither is 0,
 * with ImageStorageOptionsLocalizedEnumConverter as the TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [Flags]
    [TypeConverterAttribute(typeof(ImageStorageOptionsLocalizedEnumConverter))]
    public enum ImageStorageOptions
    {
        Neither = 0,
        Close = (1 << 0),
        Open = (1 << 1),
        Both = Close | Open
    }
}
