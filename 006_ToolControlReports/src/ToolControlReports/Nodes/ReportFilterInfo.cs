using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using Common;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public abstract class ReportFilterInfo : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The condition on column that this filter sets, with its parameters named from parameterName; null when it sets none.
        /// </summary>
        public abstract string GetSqlWhere(string column, string parameterName, List<DbParameter> parameters);
    }
}
