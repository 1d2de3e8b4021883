using System.Runtime.Serialization;
using ToolControlOperations;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports: where a tool is kept (its home location).
    /// </summary>
    [DataContract]
    public class ToolLocationNode : ReportTreeNode
    {
        public ToolLocationNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo)
            : base(parent, ReportHeadersEnum.ToolLocation, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.StorageLocation, true, 2, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.StorageLocationParent, false, 2, new ReportStringFilter()));

            Children = nodes;
        }

        private ToolLocationNode()
        {
        }

        /// <summary>
        /// Each location (locID) with its name and the name of the location above it.
        /// </summary>
        public static string StorageLocationNamesQuery()
        {
            return @"SELECT sl.ID AS locID, sl.Name AS StorageLocationName, slp.Name AS StorageLocationParentName
                    FROM Locations AS sl
                    LEFT JOIN LocationsClosure AS slc ON slc.Descendant = sl.ID AND slc.Depth = 1
                    LEFT JOIN Locations AS slp ON slp.ID = slc.Ancestor";
        }
    }
}
