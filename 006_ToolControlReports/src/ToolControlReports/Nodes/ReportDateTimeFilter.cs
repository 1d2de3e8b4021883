/*
 * Turns an optional start and end time into a SQL range condition, with one DateTime parameter per
 * bound. Either bound alone gives a one-sided condition, and neither gives null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using ToolControl.Database;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// A range of times entered in local time; dateOnly takes whole days, isUtc compares with a column kept in UTC.
    /// </summary>
    [DataContract]
    public class ReportDateTimeFilter : ReportFilterInfo
    {
        public ReportDateTimeFilter(bool dateOnly, bool isUtc)
        {
            DateOnly = dateOnly;
            IsUtc = isUtc;
        }

        [DataMember]
        public bool DateOnly { get; private set; }

        [DataMember]
        public bool IsUtc { get; private set; }

        [DataMember]
        public DateTime? From { get; set; }

        [DataMember]
        public DateTime? To { get; set; }

        public override string GetSqlWhere(string column, string parameterName, List<DbParameter> parameters)
        {
            var list = new List<string>();
            if (From != null)
            {
                // With DateOnly the start is cut to midnight before any conversion to UTC, so the
                // range begins at local midnight.
                parameters.Add(DalFactory.GetDbParameter(parameterName + "_from", SqlDbType.DateTime, ToColumnTime(DateOnly ? From.Value.Date : From.Value)));
                list.Add($"{column} >= {parameterName}_from");
            }
            if (To != null)
            {
                // With DateOnly the end moves to the next midnight and the test below is strict. A
                // To of 5 March 14:30 gives column < 6 March 00:00, which takes in all of 5 March.
                parameters.Add(DalFactory.GetDbParameter(parameterName + "_to", SqlDbType.DateTime, ToColumnTime(DateOnly ? To.Value.Date.AddDays(1) : To.Value)));
                list.Add(DateOnly ? $"{column} < {parameterName}_to" : $"{column} <= {parameterName}_to");
            }
            return list.Count == 0 ? null : string.Join(" AND ", list);
        }

        private DateTime ToColumnTime(DateTime time)
        {
            return IsUtc ? time.ToUniversalTime() : time;
        }
    }
}
