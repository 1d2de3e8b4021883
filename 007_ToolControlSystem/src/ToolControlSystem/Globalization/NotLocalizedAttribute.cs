using System;

namespace ToolControlSystem.Globalization
{
    /// <summary>
    /// An enum member marked with this is shown by its name, not looked up in EnumStrings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class NotLocalizedAttribute : Attribute { }
}
