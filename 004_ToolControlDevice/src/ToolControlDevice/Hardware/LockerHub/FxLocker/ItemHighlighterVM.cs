/*
 * Backs the overlay shown while doors are being watched. Its title lists the door addresses and
 * its content is a door grid that cannot be tapped. Its diagnostics and cancel buttons feed the
 * shared error reporter that the door monitor reads. Door colours and open marks are set through
 * methods that pass straight to the grid.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    //  The screen shown while locker hub doors stand open: what to do, the doors in their colours with the legend, the tool concerned,
    //  and the problems the user can report (diagnostics button); cancel reports a cancel to the door monitor
    public class ItemHighlighterVM : AbstractStandardDeviceOverlayVM
    {
        private readonly FxUserErrorReportingVM mUserErrorReporter;
        private string mUserInstructions;

        public ItemHighlighterVM(IDeviceInfo info, string userInstructions, List<int> doorAddresses, FxUserErrorReportingVM userErrorReporter,
            List<LegendItem> legendItems, ToolDisplay tool)
            : base($"{GUIStrings.Compartment}: {string.Join(", ", doorAddresses)}", info)
        {
            mUserErrorReporter = userErrorReporter;
            mUserInstructions = userInstructions;
            DoorAddresses = doorAddresses;
            LegendItems = legendItems ?? new List<LegendItem>();
            Tool = tool;
            // Selection is off so the grid only displays; taps raise no door events.
            ContentVM = new FxLockerVM(info, (info.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.FxSetup)
            {
                SelectionEnabled = false
            };
        }

        public List<int> DoorAddresses { get; }
        public List<LegendItem> LegendItems { get; }
        public ToolDisplay Tool { get; }
        public FxLockerVM ContentVM { get; }

        public string UserInstructions
        {
            get { return mUserInstructions; }
            private set
            {
                mUserInstructions = value;
                OnPropertyChanged(nameof(UserInstructions));
            }
        }

        public void UpdateUserInstructions(string instructions)
        {
            UserInstructions = instructions;
        }

        public bool SetDoorBackgroundBrush(int address, Brush brush)
        {
            return ContentVM.SetDoorBackgroundBrush(address, brush);
        }

        public void CheckForAutoSelectedGroupUpdate(List<int> openDoors)
        {
            // Only marks doors open or closed on the grid; a null list marks all of them closed.
            ContentVM.SetOpenDoors(openDoors);
        }

        /// <summary>
        /// The diagnostics button is enabled only when the reporter has problems to offer.
        /// </summary>
        protected override bool DiagnosticsCommandCanExecute() => mUserErrorReporter.SupportedErrors.Count > 0;

        protected override void DiagnosticsCommandExecute()
        {
            mUserErrorReporter.ShowUserErrorReportingOptions();
        }

        protected override void CancelCommandExecute()
        {
            // Does not close the overlay: the monitor takes CancelProcess on its next pass and
            // hands it to the callback, and the overlay closes only when that callback returns
            // false.
            mUserErrorReporter.UserError = FxDoorOperationCancelReasons.CancelProcess;
        }
    }
}
