/*
 * A text filter that matches the column wherever the text occurs: Text ab becomes the NVarChar
 * parameter %ab% in a LIKE test. Null or empty Text gives no condition.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControl.Database;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportStringFilter : ReportFilterInfo
    {
        [DataMember]
        public string Text { get; set; }

        public override string GetSqlWhere(string column, string parameterName, List<DbParameter> parameters)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return null;
            }
            parameters.Add(DalFactory.GetDbParameter(parameterName, SqlDbType.NVarChar, "%" + Text + "%"));
            return $"{column} LIKE {parameterName}";
        }
    }
}
