/*
 * Tracks the display state of one drawer and of the employee using it, through settable flags.
 * Only EmployeeIsValid raises a change notification when its value changes. Refresh raises a
 * notification for RefreshMonitor so bound views can re-read the other flags, which raise nothing
 * themselves.
 */
using Common;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.DisplayClasses
{
    public class DrawerStateDisplay : NotifyPropertyChangedBase
    {
        private bool mEmployeeIsValid;

        public int Id { get; }
        public int Height { get; set; }
        public bool IsTrained { get; set; }
        public bool IsOpen { get; set; }
        public bool HasPendingVerifyOrConfirm { get; set; }
        /// <summary>
        /// Starts true, but IsTrained starts false, so a new instance reports
        /// GeneratesBadDrawerStateStatus as true until IsTrained is set.
        /// </summary>
        public bool IsGoodScan { get; set; } = true;
        public WcfEventLog PendingIncompleteScanEventLog { get; set; }
        public bool HasAlertedTool { get; set; }
        public bool HasIssuedTools { get; set; }
        public bool HasIssuedToolsManagedOutOfBox { get; set; }
        public bool HasNeedsVerifyOrConfirmTools { get; set; }

        public bool EmployeeIsValid
        {
            get => mEmployeeIsValid;
            set
            {
                // Setting the same value again raises no PropertyChanged event.
                if (mEmployeeIsValid != value)
                {
                    mEmployeeIsValid = value;
                    OnPropertyChanged(nameof(EmployeeIsValid));
                }
            }
        }

        public bool EmployeeHasAlertedTool { get; set; }
        public bool EmployeeHasIssuedTools { get; set; }
        public bool EmployeeHasIssuedToolsManagedOutOfBox { get; set; }
        public bool EmployeeHasNeedsVerifyOrConfirmTools { get; set; }

        public DrawerStateDisplay(int id, int height)
        {
            Id = id;
            Height = height;
        }

        /// <summary>
        /// Never assigned, so it always reads false. Refresh uses only its name as the notification
        /// key.
        /// </summary>
        public bool RefreshMonitor { get; }

        /// <summary>
        /// True when either flag is off. For example, IsGoodScan true with IsTrained false gives
        /// true.
        /// </summary>
        public bool GeneratesBadDrawerStateStatus => !IsGoodScan || !IsTrained;

        public void Refresh()
        {
            OnPropertyChanged(nameof(RefreshMonitor));
        }
    }
}
