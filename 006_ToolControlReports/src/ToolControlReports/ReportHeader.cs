/*
 * Maps a column node's header to the SQL it selects and the SQL its filter compares, which
 * AbstractReport uses to build queries. For looks the header up in one static table. Nodes whose
 * header has no entry get no ReportHeader and so never reach a query.
 */
using System.Collections.Generic;
using ToolControlReports.Nodes;

namespace ToolControlReports
{
    /// <summary>
    /// A column of a report query: the node it comes from, what it selects, and what its filter compares
    /// (an id for list filters). Columns name the table aliases the reports join.
    /// </summary>
    public class ReportHeader
    {
        /// <summary>
        /// With one entry, the same column is both shown and filtered; with two, the first is shown
        /// and the last is filtered. Every header given a ReportListFilter in the node classes has
        /// two entries: DeviceLocationName, Description and EmployeeLastName. So their IN tests run
        /// over ids such as mt.ID while the report shows the name.
        /// </summary>
        private static readonly Dictionary<ReportHeadersEnum, string[]> sColumns = new Dictionary<ReportHeadersEnum, string[]>
        {
            { ReportHeadersEnum.TimeStamp, new[] { "it.IssuedTime" } },
            { ReportHeadersEnum.ToolsIssued, new[] { "it.Quantity" } },
            { ReportHeadersEnum.AffectedEmployee, new[] { "e.DisplayName", "e.ID" } },
            { ReportHeadersEnum.LocationName, new[] { "l.Name" } },
            { ReportHeadersEnum.GenericInfo, new[] { "lg.Name" } },
            { ReportHeadersEnum.ManufacturersPartNumber, new[] { "mt.PartNumber" } },
            { ReportHeadersEnum.Units, new[] { "ct.en", "u.ID" } },
            { ReportHeadersEnum.StorageLocation, new[] { "ln.StorageLocationName" } },
            { ReportHeadersEnum.StorageLocationParent, new[] { "ln.StorageLocationParentName" } },
            { ReportHeadersEnum.DeviceLocationName, new[] { "stl.Name", "stl.ID" } },
            { ReportHeadersEnum.DeviceSerialNumber, new[] { "d.SerialNumber" } },
            { ReportHeadersEnum.DeviceContact, new[] { "re.DisplayName" } },
            { ReportHeadersEnum.Drawer, new[] { "pkt.Drawer" } },
            { ReportHeadersEnum.Compartment, new[] { "compt.CompartmentNumber" } },
            { ReportHeadersEnum.Description, new[] { "mt.Description", "mt.ID" } },
            { ReportHeadersEnum.SerialNumber, new[] { "t.SerialNumber" } },
            { ReportHeadersEnum.ToolCustomerId, new[] { "t.CustomerID" } },
            { ReportHeadersEnum.ToolStatus, new[] { "tst.Statuses" } },
            { ReportHeadersEnum.RFIDTag, new[] { "tag.Tag" } },
            { ReportHeadersEnum.ToolParentSerialNumber, new[] { "parent.ParentSerialNumber" } },
            { ReportHeadersEnum.ToolParentPartNumber, new[] { "parent.ParentPartNumber" } },
            { ReportHeadersEnum.DeviceParentName, new[] { "dp.DeviceParentName" } },
            { ReportHeadersEnum.DeviceParentType, new[] { "dp.DeviceParentType" } },
            { ReportHeadersEnum.DeviceParentSerialNumber, new[] { "dp.DeviceParentSerialNumber" } },
            { ReportHeadersEnum.EmployeeLastName, new[] { "e.LastName", "e.ID" } },
            { ReportHeadersEnum.EmployeeFirstName, new[] { "e.FirstName" } },
            { ReportHeadersEnum.EmployeeEmail, new[] { "e.Email" } },
            { ReportHeadersEnum.EmployeeCellPhone, new[] { "e.CellPhone" } },
        };

        public ReportHeader(ReportTreeNode node, string column, string filterColumn)
        {
            Node = node;
            Column = column;
            FilterColumn = filterColumn;
        }

        public ReportTreeNode Node { get; }

        /// <summary>
        /// BuildQuery uses this enum name as the column alias, so the result table's column names
        /// are the member names.
        /// </summary>
        public ReportHeadersEnum Header => Node.ColumnHeader;

        public string Column { get; }

        public string FilterColumn { get; }

        /// <summary>
        /// The header of a node that stands for a column; null for a group or a node without one.
        /// </summary>
        public static ReportHeader For(ReportTreeNode node)
        {
            // Group headers such as Tool and Employee, and the many enum members absent from the
            // table, return null here.
            if (!sColumns.TryGetValue(node.ColumnHeader, out var columns))
            {
                return null;
            }
            // For one-entry headers the first and last entries are the same. Units gives Column
            // ct.en and FilterColumn u.ID, while SerialNumber gives t.SerialNumber for both.
            return new ReportHeader(node, columns[0], columns[columns.Length - 1]);
        }
    }
}
