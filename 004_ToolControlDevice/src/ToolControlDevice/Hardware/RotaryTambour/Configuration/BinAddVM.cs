/*
 * Guides adding bins to the rotary tambour in up to three steps. First a free space and its column
 * are picked; this step is skipped when both were passed to the constructor. Next the new bins are
 * defined in that space, and finally they are saved as stocked compartments of this device
 * location. Each step's view model calls back into the next one. The caller's callback receives
 * the new bin list, or null when the free space or column came back null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.GuiUpdaters;
using ToolControlDevice.Hardware.RotaryTambour.UserControls;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    //  Adds bins to the tambour: a free space is chosen in a column (unless given), the new bins are sized in it, then written as compartments of the device
    public class BinAddVM
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly BinDisplay mFreeSpaceBin;
        private readonly ColumnDisplay mColumn;
        private readonly Action<object> mCallback;

        public BinAddVM(IDeviceInfo deviceInfo, Action<object> callback)
            : this(deviceInfo, null, null, callback)
        {
        }

        public BinAddVM(IDeviceInfo deviceInfo, BinDisplay freeSpaceBin, ColumnDisplay column, Action<object> callback)
        {
            mDeviceInfo = deviceInfo;
            mFreeSpaceBin = freeSpaceBin;
            mColumn = column;
            mCallback = callback;
        }

        public void Start()
        {
            // Both values are needed to skip the navigation; passing only one of them still
            // launches the free-space picker.
            if (mFreeSpaceBin != null && mColumn != null)
            {
                OnFreeSpaceSelected(mFreeSpaceBin, mColumn);
            }
            else
            {
                new AddBinNavigationVM(mDeviceInfo, binSelectedCallback: OnFreeSpaceSelected).Launch();
            }
        }

        private void OnFreeSpaceSelected(BinDisplay freeSpaceBin, ColumnDisplay column)
        {
            // A null bin or column is treated as no choice: the caller gets null and nothing is
            // written.
            if (freeSpaceBin == null || column == null)
            {
                mCallback?.Invoke(null);
                return;
            }
            new NewBinDefineVM(mDeviceInfo, column, freeSpaceBin, true, OnBinsDefined).Launch();
        }

        private void OnBinsDefined(List<BinDisplay> newBins, ColumnDisplay column)
        {
            if (newBins != null && newBins.Any())
            {
                // Each bin becomes a new compartment update with id 0. Its tambour address is
                // packed from stack, column, shelf height, bin height and whether the bin size is
                // Small.
                var updates = newBins.Select(b => new WcfCompartmentUpdate(new WcfCompartment(0, mDeviceInfo.DeviceLocation.Id, CompartmentTypes.Stocked,
                    WcfCompartment.EncodeTambourAddress(b.StackAddress, b.ColumnAddress, b.ShelfHeight, b.BinHeight, b.BinSize == RotaryTambourBinSizes.Small)), false)).ToList();
                new CompartmentGuiUpdater(updates, mDeviceInfo.EventInfo).Execute(mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.EventManager, mDeviceInfo.DbConnectionString, true);
            }
            // The callback runs even when the list is null or empty, and in that case no
            // compartment update was sent.
            mCallback?.Invoke(newBins);
        }
    }
}
