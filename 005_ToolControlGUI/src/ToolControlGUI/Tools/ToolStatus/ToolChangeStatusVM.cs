/*
 * Presents and toggles the status flags of one selected tool. ChangeTool stores the permission
 * array, the login state and the tool, and CreateViews must then be called to build the status and
 * available-type collection views from that tool. Selecting a status type either sets a new
 * status, undoes a pending change, or clears an active status. Which one happens depends on the
 * tool's state and the set and clear permissions for that type, and refusals are logged and shown
 * as message overlays. Two commands open the add-status overlay and a diagnostics overlay for the
 * tool's associated device.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Common;
using Database;
using GuiShared;
using GuiShared.Diagnostics;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ToolChangeStatusVM : AbstractToolStatusControlVM {
        #region Private
        private ToolIdCardVM mToolIdCard;
        private bool mUserIsLoggedIn;
        private ToolDisplay mSelectedToolDisplay;
        private AddStatusOverlayVM mAddStatusOverlayVM;
        #endregion Private

        #region Constructors
        /// <summary>
        /// The status types come from the cache; a null cache passes null to the base class.
        /// </summary>
        public ToolChangeStatusVM(IDisplayManagerInfo info, ToolControl.Database.DisplayClasses.ToolDisplayCache infoCache, ToolIdCardVM toolIdCard = null) : base(info, infoCache?.StatusTypes) {
            mToolIdCard = toolIdCard;

            AddStatusCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolChangeStatusViewModel_AddStatusCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => AddStatusCommandCanExecute(),
                ExecuteDelegate = x => AddStatusCommandExecute()
            };

            DiagnosticsCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ToolChangeStatusViewModel_DiagnosticsCommand,
                HandlerType.Feedback,
                true) {
                CanExecuteDelegate = x => DiagnosticsCommandCanExecute(),
                ExecuteDelegate = x => DiagnosticsCommandExecute(x),
            };
        }
        #endregion Constructors

        /// <summary>
        /// Permissions and login state are assigned before the tool, so they are already in place
        /// when SelectedToolDisplay raises its change notification.
        /// </summary>
        public void ChangeTool(ToolDisplay newTool, bool[] userPermissions) {
            mPermissions = userPermissions;
            // A user counts as logged in whenever the current employee is not the locked
            // placeholder employee.
            UserIsLoggedIn = mInfo.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
            SelectedToolDisplay = newTool;
        }

        #region Public
        public bool UserIsLoggedIn {
            get { return mUserIsLoggedIn; }
            set {
                mUserIsLoggedIn = value;
                OnPropertyChanged(nameof(UserIsLoggedIn));
            }
        }

        public ToolDisplay SelectedToolDisplay {
            get { return mSelectedToolDisplay; }
            private set {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }
        #endregion

        #region Abstract Class Implementation
        /// <summary>
        /// This is null until a tool is selected through ChangeTool.
        /// </summary>
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection {
            get { return SelectedToolDisplay?.ToolStatusesCollection; }
        }

        /// <summary>
        /// The views are built from the current SelectedToolDisplay, so this must run after
        /// ChangeTool. Change notifications are raised so bindings pick up the new view objects.
        /// </summary>
        public void CreateViews() {
            CreateToolStatusesCollectionViewSource();
            OnPropertyChanged(nameof(ToolStatusesCollectionView));

            CreateAvailableStatusTypesCollectionView();
            OnPropertyChanged(nameof(AvailableStatusTypesCollectionView));
        }

        /// <summary>
        /// The two values are bit flags, and a type is supported when they share at least one bit.
        /// For example, SupportedDevices 0b0101 and ToolType 0b0100 give 0b0100, which is nonzero,
        /// so the type is supported.
        /// </summary>
        protected override bool IsStatusTypeSupported(WcfStatusType statusType) {
            return SelectedToolDisplay != null &&
                   (statusType.SupportedDevices & SelectedToolDisplay.ToolType) != 0;
        }

        protected override void OnStatusTypeSelected(IScreenObject screenObjectDisplay) {

            ToolStatusDisplay selectedStatus = null;
            // First throws when no loaded status type has this id, so the screen object must come
            // from mStatusTypes.
            WcfStatusType selectedWcfStatus = mStatusTypes.First(st => st.Id == screenObjectDisplay.Id);
            (bool set, bool clear) = GetStatusPermissions(selectedWcfStatus.Id);
            selectedStatus = SelectedToolDisplay.GetToolStatusDisplay((ToolStatuses)selectedWcfStatus.Id);

            // With no existing status display for this type, the set path is taken. Otherwise the
            // existing display is undone or cleared.
            if (selectedStatus == null) {
                // A type that blocks setting while the tool is present is refused here before
                // permissions are checked, whenever the tool is not issued.
                if (!SelectedToolDisplay.IsIssued && selectedWcfStatus.BlockSetPresent) {
                    new MessageOverlayVM(
                        selectedWcfStatus.DisplayName + ": " + GUIStrings.PreventSetWhenPresent,
                        mInfo,
                        null,
                        0,
                        false,
                        true).Launch();
                } else if (set) {
                    // When the type's issue lockout flags overlap the tool type, a confirmation
                    // dialog is shown first. The status is activated only if the user answers yes.
                    if ((selectedWcfStatus.IssueLockOut & SelectedToolDisplay.ToolType) != 0) {
                        new DialogOverlayVM(
                            GUIStrings.IssuedToolStatusLockoutSetStatusWarning,
                            mInfo,
                            r => {
                                if (r) {
                                    selectedStatus = SelectedToolDisplay.ActivateStatus(
                                        (ToolStatuses)screenObjectDisplay.Id, mInfo.CurrentEmployee);
                                }
                            },
                            GUIStrings.Set,
                            GUIStrings.Cancel,
                            0,
                            false,
                            false,
                            28d).Launch();
                    } else {
                        selectedStatus = SelectedToolDisplay.ActivateStatus(
                            (ToolStatuses)screenObjectDisplay.Id, mInfo.CurrentEmployee);
                    }
                } else {
                    Log.Write("User does not have permission to set status: " + selectedWcfStatus.LogInfo());
                    new MessageOverlayVM(
                        GUIStrings.InsufficientPermissions,
                        mInfo).Launch();
                }
            } else {
                // A pending unsaved change is undone whatever the permissions. Only an unchanged
                // active status is cleared, and that needs clear permission.
                if (selectedStatus.IsChanged) {
                    selectedStatus.Undo();
                } else if (selectedStatus.IsActive) {
                    if (clear) {
                        selectedStatus.Clear();
                    } else {
                        Log.Write("User does not have permission to clear status: " + selectedWcfStatus.LogInfo());
                        new MessageOverlayVM(
                            GUIStrings.InsufficientPermissions,
                            mInfo).Launch();
                    }
                } else {
                    // A status that is neither changed nor active gets no action beyond this log
                    // entry.
                    Log.Write("Unexpected: " + selectedStatus.ToolStatus.LogInfo());
                }
            }
        }

        public override ICommand AddStatusCommand { get; }

        private void AddStatusCommandExecute() {
            AddStatusLaunch(false, null);
        }

        private bool AddStatusCommandCanExecute() {
            return true;
        }

        /// <summary>
        /// Each launch creates a new overlay, which replaces the one kept in the field. saveMode
        /// and the callback are passed through unchanged.
        /// </summary>
        public void AddStatusLaunch(bool saveMode, Action<OverlayFinishTypes> onFinishedCallback) {
            mAddStatusOverlayVM = new AddStatusOverlayVM(
                mInfo,
                this,
                mToolIdCard,
                saveMode,
                onFinishedCallback);

            mAddStatusOverlayVM.Launch();
        }

        public override ICommand DiagnosticsCommand { get; }
        private void DiagnosticsCommandExecute (object statusObject) {
            // Command parameters that are not a ToolStatusDisplay are ignored.
            if (statusObject is ToolStatusDisplay status) {
                string deviceIdString;
                using (var connection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                    connection.Open();
                    var deviceGetter = new ToolControl.Database.Getters.WcfDeviceGetter(connection);
                    var associatedDevice = deviceGetter.GetByToolId(status.ToolStatus.ToolID);
                    // The diagnostics overlay is titled with the serial number of the device tied
                    // to the tool. Without such a device, the generic device text is used.
                    deviceIdString = associatedDevice?.SerialNumber ?? GUIStrings.Device;
                }

                new ServiceConnectDiagnosticsVM(mInfo, null, deviceIdString).Launch();
            }
        }

        private bool DiagnosticsCommandCanExecute() {
            // Enabled only for GUI types listed in the devices table, and only when the permission
            // array holds true at the OpenTIPSV3Diagnostics index. A null array or a non-device
            // GUI gives false.
            return mInfo.GuiType.IsInDevicesTable()
                ? mPermissions?[(int)Permissions.OpenTIPSV3Diagnostics] ?? false
                : false;
        }
        #endregion Abstract Class Implementation
    }
}
