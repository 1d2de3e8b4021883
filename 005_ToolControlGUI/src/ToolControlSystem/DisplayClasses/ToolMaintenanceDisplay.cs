/*
 * Wraps a tool's maintenance record together with its master maintenance limits, plus a snapshot
 * of the record taken at construction. IsChanged compares the live record with that snapshot. The
 * alert and warning flags test the same record against the master's overdue limits and its warning
 * limits.
 */
using System;
using Common;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.DisplayClasses
{
    /// <summary>
    /// A maintenance of a tool with the limits of its master maintenance: due (alerted) or near due (warned)
    /// </summary>
    public class ToolMaintenanceDisplay : NotifyPropertyChangedBase, IDisposable
    {
        private readonly WcfMasterMaintenance mMasterMaintenance;
        private readonly WcfToolMaintenance mOriginal;
        private bool mIsManagedOutOfBox;

        public ToolMaintenanceDisplay(WcfToolMaintenanceDisplay maintenance, WcfMasterTool masterTool)
        {
            var toolMaintenance = maintenance.ToolMaintenance;
            ToolMaintenance = toolMaintenance;
            // Only the six fields that IsChanged compares are copied, so edits made through
            // ToolMaintenance show up as changes.
            mOriginal = new WcfToolMaintenance
            {
                DueDate = toolMaintenance.DueDate,
                WarningDate = toolMaintenance.WarningDate,
                DateLastMaintenance = toolMaintenance.DateLastMaintenance,
                Cycles = toolMaintenance.Cycles,
                Uses = toolMaintenance.Uses,
                Issues = toolMaintenance.Issues,
            };
            mMasterMaintenance = maintenance.MasterMaintenance;
        }

        public WcfToolMaintenance ToolMaintenance { get; }

        public Action MaintenanceChange { get; set; }

        /// <summary>
        /// This is null when there is no master maintenance or it has no custom text.
        /// </summary>
        public string MaintenanceType => mMasterMaintenance?.CustomText?.ToString();

        public bool IsManagedOutOfBox
        {
            get => mIsManagedOutOfBox;
            set
            {
                mIsManagedOutOfBox = value;
                OnPropertyChanged(nameof(IsManagedOutOfBox));
            }
        }

        /// <summary>
        /// This is true only while some field differs from the snapshot; changing a value and then
        /// setting it back gives false again.
        /// </summary>
        public bool IsChanged => ToolMaintenance.DueDate != mOriginal.DueDate || ToolMaintenance.WarningDate != mOriginal.WarningDate
                                 || ToolMaintenance.DateLastMaintenance != mOriginal.DateLastMaintenance || ToolMaintenance.Cycles != mOriginal.Cycles
                                 || ToolMaintenance.Uses != mOriginal.Uses || ToolMaintenance.Issues != mOriginal.Issues;

        public bool IsMaintenanceAlerted => IsReached(ToolMaintenance.DueDate, mMasterMaintenance?.OverdueMaintCycles, mMasterMaintenance?.OverdueUses, mMasterMaintenance?.OverdueIssues);

        public bool IsMaintenanceWarned => IsReached(ToolMaintenance.WarningDate, mMasterMaintenance?.WarningMaintCycles, mMasterMaintenance?.WarningUses, mMasterMaintenance?.WarningIssues);

        private bool IsReached(DateTime? date, int? cycles, int? uses, int? issues)
        {
            // These are lifted comparisons, so a null date or a null limit makes that one test
            // false. With no master maintenance only the date test can fire. The date is compared
            // with the UTC clock. Example: Uses 10 against OverdueUses 10 counts as reached.
            return date <= DateTime.UtcNow || ToolMaintenance.Cycles >= cycles || ToolMaintenance.Uses >= uses || ToolMaintenance.Issues >= issues;
        }

        public void Dispose()
        {
            // Dropping the callback releases whatever it refers to.
            MaintenanceChange = null;
        }
    }
}
