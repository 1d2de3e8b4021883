/*
 * Turns a report's node tree into one parameterized SQL query and runs it. GetReportHeaders picks
 * the nodes that map to a column and are shown or filtered. BuildQuery selects the shown ones,
 * takes its FROM and join text from the subclass, and joins the active filters' conditions with
 * AND. Every step adds its DbParameters to one shared list, which GetReportData attaches to the
 * command before it loads the rows into a DataTable.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// A report: its tree of columns and filters, and the query made from it:
    /// SELECT the columns in use FROM the report's tables WHERE all of its conditions hold.
    /// </summary>
    public abstract class AbstractReport
    {
        protected readonly WcfReportRequestData mRequest;

        protected AbstractReport(WcfReportRequestData request)
        {
            mRequest = request;
            RootNode = new ReportTreeNode();
        }

        public abstract ReportTypes ReportType { get; }

        public string Name => LocalizedEnumConverter.GetText(typeof(ReportTypes), ReportType);

        public string Description { get; protected set; }

        public ReportTreeNode RootNode { get; protected set; }

        protected abstract string GetQueryFromClause(List<DbParameter> parameters);

        protected abstract string GetQueryTableJoinsClause(List<DbParameter> parameters);

        /// <summary>
        /// The conditions of the filters that are selected and set.
        /// </summary>
        protected virtual IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // The index i is the header's place in the header list, so each filter gets its own
            // name prefix: an int minimum on the third header becomes @filter2_min. Unselected
            // filters, and filters that return null, drop out.
            return headers
                .Select((header, i) => header.Node.FilterSelected ? header.Node.FilterInfo?.GetSqlWhere(header.FilterColumn, $"@filter{i}", parameters) : null)
                .Where(x => x != null)
                .ToList();
        }

        public List<ReportHeader> GetReportHeaders()
        {
            return RootNode.GetDescendants()
                .Select(ReportHeader.For)
                .Where(x => x != null && (x.Node.IsColumnInUse || x.Node.FilterSelected))
                .ToList();
        }

        public string BuildQuery(List<DbParameter> parameters)
        {
            var headers = GetReportHeaders();
            // This gives items such as t.SerialNumber AS [SerialNumber]. Headers kept only for
            // their filter select nothing here but still add a condition.
            var columns = headers.Where(x => x.Node.IsColumnInUse).Select(x => $"{x.Column} AS [{x.Header}]");
            // The FROM and join text is built before the WHERE list, so any parameters it adds
            // come first in the shared list.
            var query = $"SELECT {string.Join(", ", columns)} FROM {GetQueryFromClause(parameters)} {GetQueryTableJoinsClause(parameters)}";
            var where = BuildWhereList(headers, parameters).ToList();
            return where.Count == 0 ? query : $"{query} WHERE {string.Join(" AND ", where)}";
        }

        public DataTable GetReportData()
        {
            var parameters = new List<DbParameter>();
            var query = BuildQuery(parameters);
            using (var connection = DalFactory.GetDbConnection(mRequest.DbConnectionString))
            {
                connection.Open();
                var command = DalFactory.GetDbCommand(query, connection);
                command.Parameters.AddRange(parameters.ToArray());
                var table = new DataTable();
                // Load may take key constraints from the reader's schema. Holding the table in a
                // DataSet with EnforceConstraints off keeps rows that break them from failing the
                // load.
                new DataSet { EnforceConstraints = false }.Tables.Add(table);
                using (var reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
                return table;
            }
        }
    }
}
