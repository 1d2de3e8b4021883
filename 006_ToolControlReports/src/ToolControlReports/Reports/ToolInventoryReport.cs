using System.Linq;
using ToolControl.Database;
using ToolControlReports.Nodes;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// The joins of the tool inventory report that other tool reports share; each joins only when the tree uses its columns.
    /// </summary>
    public static class ToolInventoryReport
    {
        /// <summary>
        /// tst.Statuses: the names of the statuses on the tool whose id is in toolIdColumn.
        /// </summary>
        public static string GetToolStatusesJoinClause(ReportTreeNode rootNode, string toolIdColumn)
        {
            if (!IsInUse(rootNode, ReportHeadersEnum.ToolStatus))
            {
                return string.Empty;
            }

            string names = DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLite ? "group_concat(stn.en, ', ')" : "STRING_AGG(stn.en, ', ')";
            return $@"
                LEFT JOIN
                (
                    SELECT ts.ToolID AS StatusToolID, {names} AS Statuses
                    FROM ToolStatus AS ts
                    INNER JOIN StatusTypes AS sts ON sts.ID = ts.StatusID
                    INNER JOIN CustomText AS stn ON stn.ID = sts.NameTextID
                    GROUP BY ts.ToolID
                ) AS tst ON tst.StatusToolID = {toolIdColumn}";
        }

        /// <summary>
        /// dp: the device above the device location of tool t.
        /// </summary>
        public static string GetDeviceParentJoinClause(ReportTreeNode rootNode)
        {
            if (!IsInUse(rootNode, ReportHeadersEnum.DeviceParentName, ReportHeadersEnum.DeviceParentType, ReportHeadersEnum.DeviceParentSerialNumber))
            {
                return string.Empty;
            }

            return @"
                LEFT JOIN
                (
                    SELECT dpc.Descendant AS DeviceLocationID, dpl.Name AS DeviceParentName, dpl.LocationType AS DeviceParentType, dpd.SerialNumber AS DeviceParentSerialNumber
                    FROM LocationsClosure AS dpc
                    INNER JOIN Devices AS dpd ON dpd.InventoryLocationID = dpc.Ancestor
                    INNER JOIN Locations AS dpl ON dpl.ID = dpc.Ancestor
                    WHERE dpc.Depth > 0
                ) AS dp ON dp.DeviceLocationID = t.DeviceLocationID";
        }

        private static bool IsInUse(ReportTreeNode rootNode, params ReportHeadersEnum[] headers)
        {
            return rootNode.GetDescendants().Any(x => headers.Contains(x.ColumnHeader) && (x.IsColumnInUse || x.FilterSelected));
        }
    }
}
