/*
 * Overlay shown while shelves are installed in one tambour column. The constructor picks the
 * column matching the stack and column addresses and builds that column's middle-divider legend.
 * Activate then starts a door transaction on the rotary tambour hardware. When the transaction
 * reports None the overlay finishes normally; any other condition shows an error overlay and
 * cancels this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    //  Shelves installed in a fetched column: the door is opened with the shelf places lit, and the install is done when the door is closed again
    public class ShelfInstallVM : AbstractStandardDeviceOverlayVM, IColumnDisplayIndicatorBinding
    {
        private readonly IDeviceInfo mDeviceInfo;

        public ShelfInstallVM(int stackAddress, int columnAddress, string title, IDeviceInfo deviceInfo, List<ColumnDisplay> columnDisplays, Action<OverlayFinishTypes> closedCallback)
            : base(title, deviceInfo, closedCallback: closedCallback)
        {
            mDeviceInfo = deviceInfo;
            // First throws if no column display matches both addresses, so the caller must pass a
            // list that holds the requested column.
            SelectedColumnDisplay = columnDisplays.First(cd => cd.StackAddress == stackAddress && cd.ColumnAddress == columnAddress);
            var legendManager = new MiddleDividersLegendManager();
            legendManager.UpdateLegendForColumn(SelectedColumnDisplay.Bins.ToList());
            Legend = legendManager.Legend;
        }

        public ColumnDisplay SelectedColumnDisplay { get; }
        public List<LegendItem> Legend { get; }
        public BinDisplay SelectedBin { get; set; }

        public override void Activate()
        {
            base.Activate();
            // The as cast gives null when there is no hardware layer or its interface is of
            // another type, and the door transaction receives that null as is.
            new DoorTransaction(mDeviceInfo, mDeviceInfo.HardwareLayer?.HardwareInterface as RotaryTambourHardware, OnDoorTransactionCompleted).Start();
        }

        private void OnDoorTransactionCompleted(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.None)
            {
                FinishCommandExecute();
            }
            else
            {
                new ErrorMessageOverlayVM(result, mDeviceInfo).Launch();
                // The error overlay is launched before the hard cancel, and the close callback
                // receives Cancelled.
                HardCancel(OverlayFinishTypes.Cancelled);
            }
        }
    }
}
