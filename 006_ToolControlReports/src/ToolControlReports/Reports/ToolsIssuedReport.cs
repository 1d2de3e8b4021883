/*
 * Defines the tools-issued report: it sets up a tree of filter columns, then supplies the FROM
 * source, the joins and the base WHERE conditions that AbstractReport combines into its query. The
 * constructor either reuses a caller's tree or builds a default one. Rows come from IssuedTools,
 * are joined to tool, employee, location, status and device data, and are limited to the current
 * location's subtree and to tools that are not deactivated.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class ToolsIssuedReport : AbstractReport
    {
        public ToolsIssuedReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            Description = GUIStrings.ToolsIssuedDescription;

            // A supplied tree is reused as is, keeping the caller's nodes and selections, apart
            // from the forensic node stripped out below.
            if (rootNode != null)
            {
                // EventForensicsNode is created with the ForensicModeMessage header, so this finds
                // such a node; FirstOrDefault means only the first match is removed.
                var check = rootNode.Children.FirstOrDefault(t => t.ColumnHeader == ReportHeadersEnum.ForensicModeMessage);
                if (check != null)
                {
                    rootNode.Children.Remove(check);
                }
                RootNode = rootNode;
            }
            else
            {
                // The default layout starts with storage location, device location and tool nodes;
                // the storage location and tool nodes are passed true for selection and device
                // location false.
                var nodes = new List<ReportTreeNode>
                {
                    //filter nodes
                    new ToolLocationNode(RootNode, true, null), //Storage Location
                    new DeviceLocationNode(RootNode, false, null, request, enableUiFeatures, false, false),
                    new ToolTreeNode(RootNode, true, null, request, enableUiFeatures, true, false, false, null) //Tool
                };

                // Affected employee is the only column added here as unselected; the rest of these
                // are passed true.
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.TimeStamp, true, 1.6f, new ReportDateTimeFilter(false, true)));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.ToolsIssued, true, 1.0f, new ReportIntFilter()));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.MaxIssueQtyExceeded, true, 1.0f, new ReportStringFilter()));
                nodes.Add(new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures, false));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.AffectedEmployee, false, 2.5f, new ReportListFilter(ReportHeadersEnum.AffectedEmployee, request, enableUiFeatures), false));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.LocationName, true, 1.25f, new ReportStringFilter()));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.GenericInfo, true, 1.25f, new ReportStringFilter()));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.ManufacturersPartNumber, true, 1.5f, new ReportStringFilter()));
                nodes.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.Units, true, 1.0f, new ReportListFilter(ReportHeadersEnum.Units, request, enableUiFeatures)));

                //sorting nodes - none

                //grouping nodes - none
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(nodes));
            }
        }

        /// <summary>
        /// Tells the base report which report type this instance produces.
        /// </summary>
        public override ReportTypes ReportType => ReportTypes.ToolsIssued;

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            // The alias it is what the joins and WHERE conditions below use to reach the
            // issued-tool rows.
            return "IssuedTools AS it";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // Inner joins drop any issued row whose tool, employee, master tool or home location
            // is missing, while the left joins keep the row with null columns. The hideIssuedTool
            // subquery is grouped by ToolID, so a tool with several hiding statuses still matches
            // at most one row and does not multiply the issued rows.
            return $@" 
                INNER JOIN Tools AS t ON (t.ID = it.ToolId)
                INNER JOIN Employees AS e ON it.EmployeeID = e.ID
                INNER JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
                INNER JOIN Locations AS tl ON t.HomeLocationID = tl.ID
                LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID
                LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
                LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
                LEFT JOIN Locations AS l ON it.LocationID = l.ID
                LEFT JOIN LocationGenerics AS lg ON it.GenericID = lg.ID
                LEFT JOIN Locations AS stl ON t.DeviceLocationID = stl.ID
                LEFT JOIN Devices AS d ON stl.ID = d.InventoryLocationID
                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
                LEFT JOIN Tags as tag ON t.ID = tag.ToolID
                LEFT JOIN Compartments as compt ON compt.ToolID = t.ID
                LEFT JOIN
                ( 
                    {ToolLocationNode.StorageLocationNamesQuery()}
                ) AS ln ON ln.locID = t.HomeLocationID
                LEFT JOIN
                (
                    {ToolParentNode.ToolParentQuery}
                ) AS parent ON t.ID = ChildId
	            LEFT JOIN
	            (
	                SELECT ts.ToolID
	                FROM ToolStatus ts
	                INNER JOIN StatusTypes st ON st.ID = ts.StatusID
	                WHERE st.HideIssuedTool = 1
					GROUP BY ts.ToolID
	            ) AS hideIssuedTool ON hideIssuedTool.ToolID = it.ToolID
                {ToolInventoryReport.GetToolStatusesJoinClause(RootNode,"t.ID")}
                {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}
            ";
        }

        /// <summary>
        /// Every returned condition is prepended to whatever the base report builds from the
        /// selected headers.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // One parameter serves both subqueries below, so it is added to the list only once.
            string currentLocationIdParam = "@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(currentLocationIdParam, SqlDbType.Int, mRequest.CurrentLocationId));

            // A row qualifies if either the tool's home location or the location it was issued at
            // appears as a descendant of the current location in LocationsClosure. For example, a
            // tool homed outside the current subtree but issued at a descendant location is still
            // listed.
            List<string> list = new List<string>()
            {
                $@"
                        (
                            t.HomeLocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {currentLocationIdParam}
                            )

                            OR

                            it.LocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {currentLocationIdParam}
                            )
                        )",

                "t.Deactivated = 0"
            };

            // The base list is appended lazily through Concat, so base.BuildWhereList runs when
            // the result is enumerated and its parameters are added then.
            return list.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
