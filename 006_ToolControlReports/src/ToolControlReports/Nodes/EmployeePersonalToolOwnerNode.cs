/*
 * Builds the report-tree node for the employee who owns a personal tool, with six child columns:
 * last name, first name, badge ID, RFID card ID, badge issue date and active flag. Last name is
 * the only child created selected and the only one with a list filter, built from the report
 * request and the enableUiFeatures flag. The other five take free-text string filters. The TIP
 * originator and TIP responsible nodes use the same layout under their own headers.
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
    public class EmployeePersonalToolOwnerNode : ReportTreeNode
    {
        #region Constructors
        public EmployeePersonalToolOwnerNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo, WcfReportRequestData request, bool enableUiFeatures)
            : base(parent, ReportHeadersEnum.EmployeePersonalToolOwnerId, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            // All six children go into this local collection first, and Children is assigned only
            // after the last one is added.
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            // Its list filter is given the same header as the column, plus the request and UI flag
            // passed into this constructor.
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerLastName, true, 2.5f, new ReportListFilter(ReportHeadersEnum.EmployeePersonalToolOwnerLastName, request, enableUiFeatures)));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerFirstName, false, 1, new ReportStringFilter()));

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerBadgeId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerRfidCardId, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerBadgeIssueDate, false, 1, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.EmployeePersonalToolOwnerActive, false, 1, new ReportStringFilter()));

            Children = nodes;
        }

        // This is the NON DESIGNER constructor.  It is only being used by WCF.
        private EmployeePersonalToolOwnerNode()
        {
        }
        #endregion
    }
}
