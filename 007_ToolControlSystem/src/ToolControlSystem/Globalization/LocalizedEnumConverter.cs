using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Globalization
{
    /// <summary>
    /// Shows an enum value as the EnumStrings text keyed "{EnumType}_{Member}" (the first member declared
    /// with that value, so an alias shows as the member it stands for), and reads such a text back.
    /// A member without a text, or marked [NotLocalized], shows as its name.
    /// </summary>
    public class LocalizedEnumConverter : EnumConverter
    {
        public LocalizedEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                return GetText(EnumType, value, culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                var field = GetFields(EnumType).FirstOrDefault(f => GetText(EnumType, f.GetValue(null), culture) == text);
                if (field != null)
                {
                    return field.GetValue(null);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        public static string GetText(Type enumType, object value, CultureInfo culture = null)
        {
            var field = GetFields(enumType).FirstOrDefault(f => f.GetValue(null).Equals(value));
            if (field == null)
            {
                return value.ToString();
            }
            if (field.IsDefined(typeof(NotLocalizedAttribute)))
            {
                return field.Name;
            }
            return EnumStrings.ResourceManager.GetString($"{enumType.Name}_{field.Name}", culture ?? EnumStrings.Culture) ?? field.Name;
        }

        private static FieldInfo[] GetFields(Type enumType)
        {
            return enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
        }
    }
}
