/*
 * Moves custody of one employee's issued tools to another employee from an overlay. The
 * constructor stores an optional tool-id filter, a preselected receiving employee and the
 * inventory location. TransferCustody must then be called with the giving employee to load the
 * tools, because the transfer command stays disabled while FromEmployee is null or Tools is empty.
 * The employee selector overlay can replace the receiver through OnEmployeeSelected. Transfer
 * changes only the employee on each tool's issued record and sends the changes grouped by device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Employees;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.IssuedTools
{
    /// <summary>
    /// Moves the custody of the tools issued to one employee (all of them, or those of the ids given) to another employee:
    /// each stays issued, at the same time and place, to the employee picked
    /// </summary>
    public class CustodyBulkTransferVM : AbstractOverlayVM
    {
        /// <summary>
        /// Null loads every tool issued to the giving employee; otherwise only tools whose ids are
        /// in this list are loaded.
        /// </summary>
        private readonly List<int> mToolIds;
        private readonly int mInventoryLocationId;
        private WcfEmployee mToEmployee;

        /// <summary>
        /// toEmployee may be null, and the transfer stays disabled until one is picked through
        /// SelectEmployeeCommand.
        /// </summary>
        public CustodyBulkTransferVM(IDisplayManagerInfo info, List<int> toolIds, WcfEmployee toEmployee, int inventoryLocationId)
            : base(info)
        {
            mToolIds = toolIds;
            mToEmployee = toEmployee;
            mInventoryLocationId = inventoryLocationId;

            SelectEmployeeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CustodyBulkTransfer_SelectEmployeeCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => new EmployeeSelectorOverlayVM(Info, OnEmployeeSelected).Launch()
            };
            // Enabled only when both employees are set, their ids differ and at least one tool is
            // loaded; for example, a transfer from employee 12 to employee 12 stays disabled.
            TransferCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.EmployeeCustodyTranserIssuedTools, HandlerType.Generic, true)
            {
                CanExecuteDelegate = x => ToEmployee != null && FromEmployee != null && ToEmployee.Id != FromEmployee.Id && Tools.Count > 0,
                ExecuteDelegate = x => TransferCommandExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CustodyBulkTransfer_CancelCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => HardCancel()
            };
        }

        public WcfEmployee FromEmployee { get; private set; }

        public WcfEmployee ToEmployee
        {
            get => mToEmployee;
            private set
            {
                mToEmployee = value;
                OnPropertyChanged("ToEmployee");
            }
        }

        public List<ToolDisplay> Tools { get; private set; } = new List<ToolDisplay>();

        public ICommand SelectEmployeeCommand { get; }

        public ICommand TransferCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Shows the tools issued to the employee, whose custody the transfer moves
        /// </summary>
        public void TransferCustody(WcfEmployee fromEmployee)
        {
            FromEmployee = fromEmployee;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // Filters every issued-tool record in memory, keeping a record when it belongs to
                // fromEmployee and, if an id list was given, its tool id is in that list. The
                // Where and Select are deferred, so they run only when FilterByPrimaryKeys
                // enumerates them.
                var toolIds = new WcfIssuedToolGetter(dbConnection).GetAll().Where(it => it.EmployeeId == fromEmployee.Id
                    && (mToolIds == null || mToolIds.Contains(it.ToolId))).Select(it => it.ToolId);
                Tools = new ToolDisplayGetter(dbConnection, Info.UserDefinedFieldCache).FilterByPrimaryKeys(toolIds);
            }
            // Tools is replaced as a whole rather than changed, so both notifications are raised
            // to rebind the view.
            OnPropertyChanged("FromEmployee");
            OnPropertyChanged("Tools");
        }

        private void OnEmployeeSelected(IScreenObject selection)
        {
            if (selection is WcfEmployee employee)
            {
                ToEmployee = employee;
            }
        }

        private void TransferCommandExecute()
        {
            Log.Write($"Custody of {Tools.Count} tools from employee {FromEmployee.Id} to {ToEmployee.Id}");
            // One UTC time is used for every update in the transfer, so all device batches carry
            // the same change time.
            var now = DateTime.UtcNow;
            // Sends one batch per device location, because ExecuteUpdater takes a single device
            // id; for example, five tools on devices 3, 3, 7, 7, 7 make two calls.
            foreach (var device in Tools.GroupBy(t => t.ToolInfo.DeviceLocationID))
            {
                var updates = device.Select(t =>
                {
                    var issued = t.IssuedTool;
                    // Only the employee changes; issued time, location, generic location and work
                    // order are copied from the current record, so each tool stays issued as it
                    // was.
                    t.IssuedToolUpdate(ToEmployee, issued.IssuedTime, issued.Location, issued.LocationGeneric, issued.WorkOrder);
                    // WcfUpdate builds the update from the display after IssuedToolUpdate has
                    // changed it, so these two calls must stay in this order. The update is
                    // stamped with the signed-in employee.
                    return t.WcfUpdate(now, Info.CurrentEmployee);
                }).ToList();
                ToolChangeUpdaterFactory.ExecuteUpdater(Info, updates, device.Key, mInventoryLocationId);
            }
            // The overlay closes only after every device batch has been sent.
            OnFinished();
        }
    }
}
