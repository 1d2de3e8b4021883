/*
 * Lets the crib take in any tool of another device: no transfer check is made, and an accepted
 * transfer moves the tool's responsibility from its own location to the crib's for the current
 * employee.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GuiShared.ViewModels;
using ToolControlDevice.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.ToolCrib
{
    //  The crib takes a tool of another device in: its home location becomes the crib's location
    public class DifferentDeviceToolHandlerToolCribVM : DifferentDeviceToolHandlerVM, IToolCribScreenManager
    {
        /// <summary>
        /// The prompt reads the transfer word, a colon and the crib location's name.
        /// </summary>
        public DifferentDeviceToolHandlerToolCribVM(ToolDisplay tool, IDeviceInfo deviceInfo, Action<OverlayFinishTypes> closedCallback)
            : base(tool, deviceInfo, closedCallback, GUIStrings.Transfer + ": " + deviceInfo.DeviceLocation.Name)
        {
        }

        public bool IsSelected { get; set; }

        public bool AreThereUnsavedChanges()
        {
            return false;
        }

        protected override bool IsValidToTransfer(ToolDisplay tool, StringBuilder transferForbiddenReasons)
        {
            // The crib takes every tool, so the reason list stays empty.
            return true;
        }

        protected override void LaunchTransferProcess()
        {
            // Transfers this single tool from its device location to the crib's location on behalf
            // of the current employee.
            new ToolResponsibilityTransferVM(mDeviceInfo, new List<int> { mTool.Id }, mTool.ToolInfo.DeviceLocationID, mDeviceInfo.DeviceLocation.Id,
                mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.UserDefinedFieldCache, null, null, true).Launch();
        }
    }
}
