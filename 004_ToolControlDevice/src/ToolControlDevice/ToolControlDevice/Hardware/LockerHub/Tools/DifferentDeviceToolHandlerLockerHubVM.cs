/*
 * Handles a tool from another device at a locker hub by allowing its transfer here only when
 * inventory compartments are free. When the transfer goes ahead, it starts a load process for that
 * tool. IsValidToTransfer and LaunchTransferProcess override hooks of the base handler.
 */
using System;
using System.Text;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using LocalizedText = ToolControlSystem.LocalizedText;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class DifferentDeviceToolHandlerLockerHubVM : DifferentDeviceToolHandlerVM
    {
        /// <summary>
        /// Fixed at construction, so the answer does not change if compartments free up later.
        /// </summary>
        bool mHasInventoryCompartmentsAvailable;
        public DifferentDeviceToolHandlerLockerHubVM(ToolDisplay tool, IDeviceInfo deviceInfo, bool hasInventoryCompartmentsAvailable, Action<OverlayFinishTypes> closedCallback)
            : base(tool, deviceInfo, closedCallback, LocalizedText.GUIStrings.AssignCompartmentForToolFromAnotherDevice)
        {
            mHasInventoryCompartmentsAvailable = hasInventoryCompartmentsAvailable;
        }

        protected override bool IsValidToTransfer(ToolDisplay tool, StringBuilder transferForbiddenReasons)
        {
            if(!mHasInventoryCompartmentsAvailable)
            {
                // Adds a dash-prefixed line stating that no compartments are available to the
                // caller's list of reasons.
                transferForbiddenReasons.AppendLine(" - " + LocalizedText.GUIStrings.Compartments + ": " + LocalizedText.GUIStrings.NoneAvailable);
            }
            return mHasInventoryCompartmentsAvailable;
        }

        protected override void LaunchTransferProcess()
        {
            // Starts a ToolLoadProcessVM for this tool, passing null as its second argument.
            new ToolLoadProcessVM(mDeviceInfo, null, mTool).Start();
        }
    }
}
