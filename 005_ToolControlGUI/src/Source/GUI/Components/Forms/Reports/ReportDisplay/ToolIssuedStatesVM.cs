/*
 * View model for the issued-tool-states report. Its filter panel combines these nodes: tool
 * serial, RFID tag, check-in location, unassigned, work order, assembly, workbench and In. A
 * workbench hot link enters through ExecuteHotLink, which clears the filters, stores the link and
 * requests a rebuild. PresetFilters then reads the stored link to pre-select the In and workbench
 * filters.
 */
using Common.StructuresAndEnums;
using Common.ValueChecking;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using ToolControl.Database;
using ToolControl.Database.Values;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class ToolIssuedStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        /// <summary>
        /// The type-based constructor passes false to the base class, while the single-report
        /// constructor passes true along with the given report.
        /// </summary>
        public ToolIssuedStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.IssuedToolStates, false) { }

        public ToolIssuedStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport, true) { }

        protected override List<ReportTreeNode> GetFilterNodes()
        {
            // Each lookup uses First, so a report tree missing any of these headers throws
            // InvalidOperationException instead of yielding a shorter filter list.
            ReportTreeNode toolToolSerial = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.List).Children.First(x => x.ColumnHeader == ReportHeadersEnum.ToolSerialsFilter);
            ReportTreeNode toolHighRFIDTag = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.RFIDTag);
            ReportTreeNode checkInLX = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.CheckInLocation).Children.First(x => x.ColumnHeader == ReportHeadersEnum.LocationList);
            ReportTreeNode workOrders = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.WorkOrder);
            ReportTreeNode assemblies = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Assembly);
            ReportTreeNode workBenches = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.WorkbenchNon);
            ReportTreeNode inQ = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.In);
            ReportTreeNode unassigneds = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.UnassignedTool);

            // The unassigned-tool node is flagged ColumnSelected before it is returned. The
            // returned order, with unassigneds fourth, differs from the lookup order above.
            unassigneds.ColumnSelected = true;

            return new List<ReportTreeNode> { toolToolSerial, toolHighRFIDTag, checkInLX, unassigneds, workOrders, assemblies, workBenches, inQ };
        }



        public override void PresetFilters()
        {
            // Only workbench hot links preset anything, and with no hot link the null-conditional
            // makes the test false. Nodes are found with FirstOrDefault, so a missing node, or a
            // filter that is not a ReportListFilter, is skipped quietly.
            if (mHotLinkInfo?.Type == HotLinkTargetTypes.Workbench)
            {
                ReportTreeNode inQ = FilterNodes.FirstOrDefault(x => x.ColumnHeader == ReportHeadersEnum.In);
                if (inQ != null)
                {
                    if (inQ.FilterInfo is ReportListFilter inQFilter)
                    {
                        inQ.FilterSelected = true;
                        // Toggles the item with id 1 and the localized True label in the In list
                        // filter.
                        inQFilter.ToggleItem(new ReportFilterItem(1, GUIStrings.True), false);
                    }
                }

                ReportTreeNode worksBenches = FilterNodes.FirstOrDefault(x => x.ColumnHeader == ReportHeadersEnum.WorkbenchNon);

                if (worksBenches != null)
                {
                    if (worksBenches.FilterInfo is ReportListFilter worksBenchFilter)
                    {
                        // The workbench item reuses the hot link's Id and DisplayName, so a link
                        // with Id 7 toggles filter item 7.
                        ReportFilterItem newItem = new ReportFilterItem(mHotLinkInfo.Id, mHotLinkInfo.DisplayName);
                        worksBenches.FilterSelected = true;
                        worksBenchFilter.ToggleItem(newItem, false);
                    }
                }
            }
        }

        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if (hotLink.Type == HotLinkTargetTypes.Workbench)
            {
                // Filters are cleared before the link is stored, so earlier selections do not
                // combine with the preset. Non-workbench links are ignored here.
                ClearFilters(true);
                mHotLinkInfo = hotLink;

                RequestReportRebuild();

                SubTabSelected = true;
            }
        }
    }
}
