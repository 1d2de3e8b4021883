/*
 * Builds the report-tree node for the employee responsible for a TIP, giving it child columns for
 * last name, first name, badge ID, RFID card ID, badge issue date and active flag. Only last name
 * starts selected and gets a list filter from the request and the enableUiFeatures flag. Every
 * other column starts unselected with a free-text string filter, matching the originator and
 * personal tool owner nodes.
 */
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using System.Xml.Serialization;
using System.Runtime.Serialization;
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
    [DataContract]
    public class EmployeeTIPResponsibleNode : ReportTreeNode
    {
        #region Constructors
        public EmployeeTIPResponsibleNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures)
            : base(parent, ReportHeadersEnum.EmployeeTIPResponsibleId, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            // Children are added to this local collection and assigned in one step at the end.
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            // Unlike its siblings, this column is passed true for selection and a ReportListFilter
            // keyed to its own header.
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleLastName, true, 2.5f, new ReportListFilter(ReportHeadersEnum.EmployeeTIPResponsibleLastName, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleFirstName, false, 1, new ReportStringFilter()));

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleBadgeId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleRfidCardId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleBadgeIssueDate, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPResponsibleActive, false, 1, new ReportStringFilter()));

            Children = nodes;
        }

        // This is the NON DESIGNER constructor.  It is only being used by WCF.
        private EmployeeTIPResponsibleNode()
        {
        }
        #endregion
    }
}
