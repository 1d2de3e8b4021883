/*
 * Narrows the bin navigation screen to picking a free-space area for a new bin. Selecting a
 * free-space bin runs the finish command at once, so no separate fetch step is needed. The custom
 * action button opens the door for a fit check, and it is enabled only while the door is closed
 * and fetching is enabled for the selected column.
 */
using GuiShared.Device.Hardware.Interfaces;
using System.Collections.Generic;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class AddBinNavigationVM : BinNavigationVM
    {
        public AddBinNavigationVM(IDeviceInfo deviceInfo, List<ColumnDisplay> columnDisplays = null, System.Action<ToolControlGUI.Tools.Compartments.BinDisplay, ColumnDisplay> binSelectedCallback = null, ToolControlGUI.Tools.Compartments.BinDisplay targetBin = null)
            : base(deviceInfo, null, columnDisplays, binSelectedCallback, targetBin, "*Select free space area to add new bin")
        {
        }

        protected override void BinSelectedAction(ToolControlGUI.Tools.Compartments.BinDisplay selectedBin)
        {
            // this bin selection replaces the Fetch command button in this mode
            if (selectedBin != null && selectedBin.BinType == ToolControlGUI.Tools.Compartments.RotaryTambourBinTypes.FreeSpace)
            {
                // A null selection, or a bin of any other type, does nothing, so only free space
                // can finish this step.
                FinishCommand.Execute(null);
            }
        }

        public override string CustomActionButtonText
        {
            get
            {
                return "*Open door for fit check";
            }
        }

        protected override bool CustomCommandCanExecute()
        {
            // Both conditions must hold; an open door blocks a second open request through this
            // button.
            return DoorIsClosed && EnableFetchForSelectedColumn;
        }

        protected override void CustomCommandExecute()
        {
            mDoorMonitor.OpenDoor();
        }

        public override bool SupportsCommands
        {
            get
            {
                // this class doesn't need the common command bar controls -- it uses the standard bar below the columns
                return false;
            }
        }

        public override bool SupportsShowExtraLargeOption
        {
            get
            {
                return true;
            }
        }
    }
}
