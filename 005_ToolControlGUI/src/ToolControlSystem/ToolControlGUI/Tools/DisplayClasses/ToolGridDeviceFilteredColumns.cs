using System;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Controls;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem;


namespace ToolControlGUI.Tools {
    /// <summary>
    /// Provides UI of the tool grid datagrid columns
    /// </summary>
    public class ToolGridDeviceFilteredColumns : AbstractFilteredDataGridColumns, IToolGridDevice {
        private readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// The display cache is built only when a connection string is given. PrimaryHeader reads
        /// the cache, so it needs that string to have been present.
        /// </summary>
        public ToolGridDeviceFilteredColumns(IDisplayManagerInfo info, bool emphasizeLocationDisplay= false) : base(info) {
            this.EmphasizeLocationDisplay = emphasizeLocationDisplay;
            if (info.DbConnectionString != null) {
                // The connection is open only while the cache is constructed and is disposed right
                // after.
                using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString)) {
                    conn.Open();
                    this.mToolDisplayCache = new ToolDisplayCache(conn, info.UserDefinedFieldCache);
                }
            }
        }

        /// <summary>
        /// If we're using the filtered datagrid with columns and do not want the filter visible, this should be overridden to return false.
        /// </summary>
        public override bool IsFilterVisible => false;

        /// <summary>
        /// OnFilterRefresh dereferences this, so it must be assigned before any filter refresh
        /// fires.
        /// </summary>
        public ICollectionView FilteredView { get; set; }

        /// <summary>
        /// Text description for the filter dropdown that's the first item listed
        /// </summary>
        public string PrimaryHeader {
            get { return this.mToolDisplayCache.PrimaryHeaderGetter.Invoke(); }
        }

        /// <summary>
        /// UI presentation of the data grid is optimized for the laptop website
        /// </summary>
        public bool EmphasizeLocationDisplay { get; }

        /// <summary>
        /// Other classes need access to this, so making it public but also not allowing it to be changed.
        /// </summary>
        public new Predicate<object> FilterPredicate {
            // Declared with 'new', so callers that hold the base type still go through the base
            // accessor.
            get { return base.FilterPredicate; }
        }

        protected override void OnFilterRefresh() {
            // The refresh is sent to the UI thread because a filter change can come from another
            // thread.
            this.FilteredView.RefreshOnUIThread(true);
        }
    }
}
