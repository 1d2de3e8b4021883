using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlSystem
{
    public static class EnumHelpers
    {
        /// <summary>The distinct values of the enum the condition holds for</summary>
        public static List<T> ValuesWhereTrue<T>(Func<T, bool> condition) where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct().Where(condition).ToList();
        }
    }
}
