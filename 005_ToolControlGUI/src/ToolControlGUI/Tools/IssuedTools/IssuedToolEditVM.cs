/*
 * Edits the issued record of one tool in an overlay. The constructor copies the tool's current
 * employee, issued time, location, generic location and work order into this view model, so the
 * user works on copies. The employee and work-location commands open selectors whose callbacks
 * overwrite those copies. Save writes all five values back to the tool and closes; Cancel closes
 * without touching the tool.
 */
using System;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Employees;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.IssuedTools
{
    /// <summary>
    /// Edits who a tool is issued to, when, and where it is used (work location, generic, work order); the tool takes them on save
    /// </summary>
    public class IssuedToolEditVM : AbstractOverlayVM
    {
        private readonly ToolDisplay mTool;
        private WcfEmployee mEmployee;
        private WcfLocation mLocation;
        private WcfLocationGeneric mLocationGeneric;
        private string mWorkOrder;

        public IssuedToolEditVM(IDisplayManagerInfo info, ToolDisplay tool, bool isEdit)
            : base(info)
        {
            mTool = tool;
            // isEdit only chooses the title prefix; the values loaded are the same either way.
            Title = (isEdit ? GUIStrings.Editing : GUIStrings.Issued) + ": " + tool.MasterTool.PartNumber;
            var issued = tool.IssuedTool;
            mEmployee = issued.Employee;
            IssuedTime = issued.IssuedTime;
            mLocation = issued.Location;
            mLocationGeneric = issued.LocationGeneric;
            mWorkOrder = issued.WorkOrder;

            ChangeEmployeeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.IssuedToolEdit_ChangeEmployeeCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => new EmployeeSelectorOverlayVM(Info, OnEmployeeSelected).Launch()
            };
            // The work-location selector is given the tool's device, the employee currently chosen
            // here and the event's parent location, with skipDeviceBypass set to true; its answer
            // arrives in OnWorkLocationSelected.
            ChangeWorkLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.IssuedToolEdit_ChangeWorkLocationCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => new WorkLocationSelectManager(Info, mTool.ToolInfo.DeviceLocationID, Employee, Info.EventInfo.DeviceParentLocationId,
                    OnWorkLocationSelected, skipDeviceBypass: true)
            };
            // Save needs an employee; a record whose employee is null can't be saved until one is
            // picked.
            SaveCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.IssuedToolEdit_SaveCommand, HandlerType.Generic, true)
            {
                CanExecuteDelegate = x => Employee != null,
                ExecuteDelegate = x => SaveCommandExecute()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.IssuedToolEdit_CancelCommand, HandlerType.Generic, true)
            {
                ExecuteDelegate = x => HardCancel()
            };
        }

        public string Title { get; }

        /// <summary>
        /// The view writes this value directly; no change notification is raised, unlike the other
        /// edited values.
        /// </summary>
        public DateTime IssuedTime { get; set; }

        public WcfEmployee Employee
        {
            get => mEmployee;
            private set
            {
                mEmployee = value;
                OnPropertyChanged("Employee");
            }
        }

        public WcfLocation Location
        {
            get => mLocation;
            private set
            {
                mLocation = value;
                OnPropertyChanged("Location");
            }
        }

        public WcfLocationGeneric LocationGeneric
        {
            get => mLocationGeneric;
            private set
            {
                mLocationGeneric = value;
                OnPropertyChanged("LocationGeneric");
            }
        }

        public string WorkOrder
        {
            get => mWorkOrder;
            // Publicly settable so the user can type a work order; a work-location selection can
            // also overwrite it.
            set
            {
                mWorkOrder = value;
                OnPropertyChanged("WorkOrder");
            }
        }

        public ICommand ChangeEmployeeCommand { get; }

        public ICommand ChangeWorkLocationCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand CancelCommand { get; }

        private void OnEmployeeSelected(IScreenObject selection)
        {
            // A selection that is not an employee is ignored, and the current employee stays.
            if (selection is WcfEmployee employee)
            {
                Employee = employee;
            }
        }

        /// <summary>
        /// The employee and parentLocationId passed back by the selector are not used. A null
        /// location means nothing was chosen and leaves every value unchanged. Otherwise location
        /// and generic location are both replaced, even when the generic location is null, and a
        /// null work order keeps the typed one.
        /// </summary>
        private void OnWorkLocationSelected(WcfEmployee employee, int? parentLocationId, WcfLocation location, WcfLocationGeneric locationGeneric, string workOrder)
        {
            if (location == null)
            {
                return;
            }
            Location = location;
            LocationGeneric = locationGeneric;
            if (workOrder != null)
            {
                WorkOrder = workOrder;
            }
        }

        private void SaveCommandExecute()
        {
            // The edited values reach the tool only here, so cancelling leaves the tool as it was.
            mTool.IssuedToolUpdate(Employee, IssuedTime, Location, LocationGeneric, WorkOrder);
            OnFinished();
        }
    }
}
