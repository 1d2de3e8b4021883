/*
 * View model for the tool status states report, built either from a report type or from a single
 * given report, with one filter node.
 */
using GuiShared;
using System.Collections.Generic;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class ToolStatusStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        public ToolStatusStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolStatusStates, false) { }

        public ToolStatusStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport, true) { }

        protected override List<ReportTreeNode> GetFilterNodes()
        {
            // First throws if the root has no UtilityVariableDetail child.
            ReportTreeNode printTag = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.UtilityVariableDetail);

            return new List<ReportTreeNode> { printTag };
        }
    }
}
