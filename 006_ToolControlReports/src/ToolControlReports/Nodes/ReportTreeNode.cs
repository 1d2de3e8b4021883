/*
 * A node of a report's column tree: group nodes hold children, and leaf nodes stand for columns
 * with an optional filter. Selection flags raise change notifications for binding. The report
 * classes read IsColumnInUse and GetDescendants to decide which columns to select and filter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Common;
using ToolControlOperations;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// A column or a group of columns of a report, with its filter.
    /// </summary>
    [DataContract]
    public class ReportTreeNode : NotifyPropertyChangedBase
    {
        public ReportTreeNode(ReportTreeNode parent, ReportHeadersEnum columnHeader, bool isSelected, float width, ReportFilterInfo filterInfo, bool isSortable = true, bool isTreeViewVisible = false, bool isFreezeable = false)
        {
            Parent = parent;
            ColumnHeader = columnHeader;
            // Setting the field rather than ColumnSelected raises no change notification during
            // construction.
            mColumnSelected = isSelected;
            Width = width;
            FilterInfo = filterInfo;
            IsSortable = isSortable;
            IsTreeViewVisible = isTreeViewVisible;
            IsFreezeable = isFreezeable;
        }

        /// <summary>
        /// Used for a report's root node, which has no parent and a default ColumnHeader.
        /// GetDescendants leaves out the node it is called on, so that header never reaches a
        /// query.
        /// </summary>
        protected internal ReportTreeNode()
        {
        }

        /// <summary>
        /// Parent is not a DataMember, so the data contract does not carry it.
        /// </summary>
        [XmlIgnore]
        public ReportTreeNode Parent { get; private set; }

        [DataMember]
        public ReportHeadersEnum ColumnHeader { get; private set; }

        [DataMember]
        public float Width { get; private set; }

        [DataMember]
        public ReportFilterInfo FilterInfo { get; private set; }

        [DataMember]
        public bool IsSortable { get; private set; }

        [DataMember]
        public bool IsTreeViewVisible { get; private set; }

        [DataMember]
        public bool IsFreezeable { get; private set; }

        /// <summary>
        /// A leaf under Tool under the root is in use only when both the leaf and Tool are
        /// selected. The root's own flag is never checked.
        /// </summary>
        [DataMember]
        public bool ColumnSelected
        {
            get { return mColumnSelected; }
            set
            {
                mColumnSelected = value;
                OnPropertyChanged();
            }
        }
        private bool mColumnSelected;

        [DataMember]
        public bool FilterSelected
        {
            get { return mFilterSelected; }
            set
            {
                mFilterSelected = value;
                OnPropertyChanged();
            }
        }
        private bool mFilterSelected;

        [DataMember]
        public ObservableCollectionRange<ReportTreeNode> Children
        {
            get { return mChildren; }
            set
            {
                mChildren = value;
                OnPropertyChanged();
            }
        }
        private ObservableCollectionRange<ReportTreeNode> mChildren = new ObservableCollectionRange<ReportTreeNode>();

        /// <summary>
        /// A column is shown when it and every group above it are selected.
        /// </summary>
        [XmlIgnore]
        public bool IsColumnInUse => ColumnSelected && (Parent?.Parent == null || Parent.IsColumnInUse);

        public IEnumerable<ReportTreeNode> GetDescendants()
        {
            // The walk is pre-order and lazy: each child comes before its own descendants, and the
            // walk runs again on every enumeration.
            return Children.SelectMany(x => new[] { x }.Concat(x.GetDescendants()));
        }
    }
}
