/*
 * Trims, by reflection, every public read-write string property of the object's runtime type, so
 * the properties of derived classes are cleaned too. A null item throws.
 */
using System.Linq;
using System.Reflection;

namespace ToolControlSystem.Wcf
{
    public static class StringCleanupExtensions
    {
        /// <summary>
        /// Trims the object's settable string properties; a blank one becomes null (not those marked ExcludeFromStringCleanup)
        /// </summary>
        public static void CleanUpStringProperties(this object item)
        {
            foreach (var property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(ExcludeFromStringCleanup))))
            {
                var value = (string)property.GetValue(item);
                if (value != null)
                {
                    // For example, "  A1 " becomes "A1" and "   " becomes null; a null value is
                    // never written back.
                    property.SetValue(item, string.IsNullOrWhiteSpace(value) ? null : value.Trim());
                }
            }
        }
    }
}
