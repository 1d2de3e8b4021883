/*
 * Builds the device location group of a report tree. The group's own header maps to no column, so
 * the group neither selects nor filters. It only gates its children: each child is made with this
 * as parent, so it is shown only while the group is selected. Location name is selected by default
 * and filtered by a list of ids. Serial number and contact take text filters. Drawer and
 * compartment are added only when asked for and take integer ranges.
 */
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports: the device a tool belongs in.
    /// </summary>
    [DataContract]
    public class DeviceLocationNode : ReportTreeNode
    {
        public DeviceLocationNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures, bool includeDrawer, bool includeCompartment)
            : base(parent, ReportHeadersEnum.DeviceLocation, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceLocationName, true, 2, new ReportListFilter(ReportHeadersEnum.DeviceLocationName, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceSerialNumber, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.DeviceContact, false, 2, new ReportStringFilter()));
            if (includeDrawer)
            {
                nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.Drawer, false, 0.75f, new ReportIntFilter()));
            }
            if (includeCompartment)
            {
                nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.Compartment, false, 0.75f, new ReportIntFilter()));
            }

            Children = nodes;
        }

        private DeviceLocationNode()
        {
        }
    }
}
