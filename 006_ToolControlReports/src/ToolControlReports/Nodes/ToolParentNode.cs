/*
 * Builds the parent-tool group of a report tree with two text-filtered children: parent serial
 * number, selected by default, and parent part number, not selected. ToolParentQuery gives one row
 * per child tool that has a parent. Its inner joins drop links whose parent tool or master tool is
 * missing. Its column names match the parent entries in ReportHeader.
 */
using System.Runtime.Serialization;
using ToolControlOperations;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// For reports: the tool (kit) a tool is part of.
    /// </summary>
    [DataContract]
    public class ToolParentNode : ReportTreeNode
    {
        /// <summary>
        /// Each child tool (ChildId) with its parent's serial and part numbers.
        /// </summary>
        public const string ToolParentQuery = @"SELECT tpc.ChildId, pt.SerialNumber AS ParentSerialNumber, pmt.PartNumber AS ParentPartNumber
                    FROM ToolsParentChild AS tpc
                    INNER JOIN Tools AS pt ON pt.ID = tpc.ParentId
                    INNER JOIN MasterTools AS pmt ON pmt.ID = pt.MasterToolID";

        public ToolParentNode(ReportTreeNode parent, bool isSelected, ReportFilterInfo reportInfo)
            : base(parent, ReportHeadersEnum.ToolParent, isSelected, 0, reportInfo, true, isTreeViewVisible: true)
        {
            var nodes = new ObservableCollectionRange<ReportTreeNode>();

            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.ToolParentSerialNumber, true, 1.5f, new ReportStringFilter()));
            nodes.Add(new ReportTreeNode(this, ReportHeadersEnum.ToolParentPartNumber, false, 1.5f, new ReportStringFilter()));

            Children = nodes;
        }

        private ToolParentNode()
        {
        }
    }
}
