/*
 * Builds the report-tree node for a device's parent, with three child columns for its name, type
 * and serial number, each taking a free-text string filter and each created unselected. The node
 * itself is selected or not as the caller asks and carries the caller's ReportFilterInfo, while
 * the private constructor gives WCF an instance without these children.
 */
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using System.Xml.Serialization;
using System.Data.SqlClient;
using ToolControlSystem.Wcf;
using ToolControl.Database;
using System.Data.Common;
using ToolControlSystem;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports
    /// </summary>
    public class DeviceParentNode : ReportTreeNode
    {
        #region Constructors
        public DeviceParentNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo)
            : base(parent, ReportHeadersEnum.DeviceParent, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            // The children are gathered in a local collection and handed to Children once, so the
            // tree receives all three in a single assignment.
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceParentName, false, 2, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceParentType, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceParentSerialNumber, false, 2, new ReportStringFilter()));

            Children = nodes;
        }

        // This is the NON DESIGNER constructor.  It is only being used by WCF.
        private DeviceParentNode()
        {
        }
        #endregion
    }
}
