/*
 * Uses reflection to find which simple data members differ between two versions of an object. Each
 * difference is formatted as text that the loggers filter by its "Name:" prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.ChangeLogging
{
    /// <summary>
    /// The data members whose value differs between two versions of a Wcf object, as "Name: old -> new"
    /// </summary>
    internal static class PropertyChanges
    {
        internal static List<string> Between<T>(T previous, T update)
        {
            // The declared type T is used, so members that exist only on a derived runtime type
            // are not compared.
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(DataMemberAttribute)) && !p.IsDefined(typeof(ExcludeFromUpdateTest)) && IsSimple(p.PropertyType))
                .Select(p => (p.Name, Old: p.GetValue(previous), New: p.GetValue(update)))
                .Where(v => !Equals(v.Old, v.New))
                .Select(v => Describe(v.Name, v.Old, v.New))
                .ToList();
        }

        /// <summary>
        /// A null on either side is printed as EMPTY_SYMBOL, so a cleared value reads as its old
        /// value, then " -&gt; ", then the symbol.
        /// </summary>
        internal static string Describe(string name, object oldValue, object newValue)
        {
            var empty = ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL;
            return $"{name}: {oldValue ?? empty} -> {newValue ?? empty}";
        }

        private static bool IsSimple(Type type)
        {
            // Nullable types are unwrapped, so int? counts as simple, while nested objects, arrays
            // and lists are skipped.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }
    }
}
