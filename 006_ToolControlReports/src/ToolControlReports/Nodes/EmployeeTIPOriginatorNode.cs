/*
 * Builds the report-tree node for the employee recorded as a TIP's originator, with child columns
 * for last name, first name, badge ID, RFID card ID, badge issue date and active flag. As in the
 * personal tool owner node, only last name starts selected and uses a ReportListFilter built from
 * the request and enableUiFeatures. The remaining five columns use plain string filters and start
 * unselected.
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
    public class EmployeeTIPOriginatorNode : ReportTreeNode
    {
        #region Constructors
        public EmployeeTIPOriginatorNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures)
            : base(parent, ReportHeadersEnum.EmployeeTIPOriginatorId, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            // The collection is filled completely before it replaces Children, so the tree never
            // sees a partial set.
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            // This is the one child passed true for selection, and its list filter is keyed to the
            // same header as the column.
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorLastName, true, 2.5f, new ReportListFilter(ReportHeadersEnum.EmployeeTIPOriginatorLastName, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorFirstName, false, 1, new ReportStringFilter()));

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorBadgeId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorRfidCardId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorBadgeIssueDate, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeeTIPOriginatorActive, false, 1, new ReportStringFilter()));

            Children = nodes;
        }

        // This is the NON DESIGNER constructor.  It is only being used by WCF.
        private EmployeeTIPOriginatorNode()
        {
        }
        #endregion
    }
}
