/*
 * Copies the six maintenance values of a ToolMaintenanceDisplay into editable properties at
 * construction, so edits do not touch the maintenance record until saved. Save writes them back,
 * logs the new values, invokes the display's MaintenanceChange callback and finishes. Cancel
 * hard-cancels and leaves the maintenance as it was.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolMaintenances
{
    /// <summary>
    /// Edits a tool's maintenance (dates and counts): the values go to the tool's maintenance on save, and the tool recounts its maintenance state
    /// </summary>
    public class ToolMaintenanceOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// Shared with the caller; Save writes into its ToolMaintenance object directly.
        /// </summary>
        private readonly ToolMaintenanceDisplay mToolMaintenance;

        public ToolMaintenanceOverlayVM(IDisplayManagerInfo info, ToolMaintenanceDisplay toolMaintenance)
            : base(info)
        {
            mToolMaintenance = toolMaintenance;
            // Values are copied here, so Cancel needs no restore step.
            var maintenance = toolMaintenance.ToolMaintenance;
            DueDate = maintenance.DueDate;
            WarningDate = maintenance.WarningDate;
            DateLastMaintenance = maintenance.DateLastMaintenance;
            Cycles = maintenance.Cycles;
            Uses = maintenance.Uses;
            Issues = maintenance.Issues;

            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolMaintenanceOverlay_SaveCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => SaveCommandExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolMaintenanceOverlay_CancelCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => HardCancel()
            };
        }

        /// <summary>
        /// Read straight from the display; it is not editable here.
        /// </summary>
        public string MaintenanceType => mToolMaintenance.MaintenanceType;

        /// <summary>
        /// These properties raise no change notification, so values set in code after construction
        /// would not show in a bound view.
        /// </summary>
        public DateTime? DueDate { get; set; }

        public DateTime? WarningDate { get; set; }

        public DateTime? DateLastMaintenance { get; set; }

        public int? Cycles { get; set; }

        public int? Uses { get; set; }

        public int? Issues { get; set; }

        public ICommand SaveCommand { get; }

        public ICommand CancelCommand { get; }

        private void SaveCommandExecute()
        {
            var maintenance = mToolMaintenance.ToolMaintenance;
            maintenance.DueDate = DueDate;
            maintenance.WarningDate = WarningDate;
            maintenance.DateLastMaintenance = DateLastMaintenance;
            maintenance.Cycles = Cycles;
            maintenance.Uses = Uses;
            maintenance.Issues = Issues;
            // Logs the tool id, the master maintenance id and every saved value.
            Log.Write($"Tool {maintenance.ToolId} maintenance {maintenance.MasterMaintenanceId}: due {DueDate}, warning {WarningDate}, last {DateLastMaintenance}, " +
                $"cycles {Cycles}, uses {Uses}, issues {Issues}");
            // Invoked only after every value is stored, so whatever it recounts sees the new
            // values.
            mToolMaintenance.MaintenanceChange?.Invoke();
            // The overlay finishes only after the callback has run.
            OnFinished();
        }
    }
}
