/*
 * Builds the employee group of a report tree, whose children are shown only while the group itself
 * is selected. Last name is selected by default and has a list filter, which compares employee ids
 * rather than names. First name takes a text filter. Email and cell phone are added only when
 * includeContactInfo is set, and also take text filters.
 */
using System.Runtime.Serialization;
using ToolControlOperations;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports: the employee who has the tool.
    /// </summary>
    [DataContract]
    public class EmployeeTreeNode : ReportTreeNode
    {
        public EmployeeTreeNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures, bool includeContactInfo)
            : base(parent, ReportHeadersEnum.Employee, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeLastName, true, 2.5f, new ReportListFilter(ReportHeadersEnum.EmployeeLastName, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeFirstName, false, 1, new ReportStringFilter()));
            if (includeContactInfo)
            {
                nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeEmail, false, 2, new ReportStringFilter()));
                nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeCellPhone, false, 1.5f, new ReportStringFilter()));
            }

            Children = nodes;
        }

        private EmployeeTreeNode()
        {
        }
    }
}
