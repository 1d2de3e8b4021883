/*
 * An inclusive integer range filter in which each bound that is set adds an int parameter and a
 * test. Minimum 2 and Maximum 5 on the fourth header give column >= @filter3_min AND column <=
 * @filter3_max. With neither bound set the result is null and no condition is added.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControl.Database;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ReportIntFilter : ReportFilterInfo
    {
        [DataMember]
        public int? Minimum { get; set; }

        [DataMember]
        public int? Maximum { get; set; }

        public override string GetSqlWhere(string column, string parameterName, List<DbParameter> parameters)
        {
            var list = new List<string>();
            if (Minimum != null)
            {
                parameters.Add(DalFactory.GetDbParameter(parameterName + "_min", SqlDbType.Int, Minimum.Value));
                list.Add($"{column} >= {parameterName}_min");
            }
            if (Maximum != null)
            {
                parameters.Add(DalFactory.GetDbParameter(parameterName + "_max", SqlDbType.Int, Maximum.Value));
                list.Add($"{column} <= {parameterName}_max");
            }
            return list.Count == 0 ? null : string.Join(" AND ", list);
        }
    }
}
