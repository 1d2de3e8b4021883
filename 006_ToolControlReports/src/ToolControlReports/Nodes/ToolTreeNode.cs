/*
 * Builds a tool group of a report tree. Serial number and description are selected by default,
 * customer id and RFID tag are not, and status is added only when asked for. Description's list
 * filter compares master tool ids. The parent-tool group is added unselected, so its serial number
 * column stays out of the SELECT until that group, and this one, are selected, even though the
 * column itself is selected by default.
 */
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports: a tool, shown under header (Tool when none is given).
    /// </summary>
    [DataContract]
    public class ToolTreeNode : ReportTreeNode
    {
        public ToolTreeNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures,
            bool includeStatuses, bool includeParent, bool includeDeviceParent, ReportHeadersEnum? header)
            : base(parent, header ?? ReportHeadersEnum.Tool, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.SerialNumber, true, 1.5f, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.Description, true, 2.5f, new ReportListFilter(ReportHeadersEnum.Description, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.ToolCustomerId, false, 1.5f, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.RFIDTag, false, 1.5f, new ReportStringFilter()));
            if (includeStatuses)
            {
                nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.ToolStatus, false, 2, new ReportStringFilter()));
            }
            if (includeParent)
            {
                nodes.Add(new ToolParentNode(this, false, null));
            }
            if (includeDeviceParent)
            {
                nodes.Add(new DeviceParentNode(this, false, null));
            }

            Children = nodes;
        }

        private ToolTreeNode()
        {
        }
    }
}
