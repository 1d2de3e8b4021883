using System.Data.Common;
using System.Data;
using System.Linq;

namespace ToolControl.Database
{
    public static class DataExtractionHelper
    {
        /// <summary>
        /// This will log the information in the current datarow. Additional checking should be done on whether this reader is positioned correctly
        /// </summary>
        public static string LogInfo(this DbDataReader dr)
        {
            // Reads only the current row, so call it after Read() has returned true. Output looks
            // like "Id=3;Name=Drill".
            return string.Join(";", Enumerable.Range(0, dr.FieldCount).Select(idx => dr.GetName(idx) + "=" + dr[idx].ToString()));
        }
    }
}
