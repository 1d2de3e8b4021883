/*
 * Launch logs the scan, asks the derived class whether the tool may transfer, and either shows the
 * reasons in a message overlay or asks for confirmation in a dialog whose accept button reads
 * Transfer. Derived classes supply the check and the transfer itself; the closed callback is
 * called from whichever overlay is shown, when it closes.
 */
using System;
using System.Text;
using Common;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Tools
{
    //  A tool of another device scanned here: why it cannot come to this device, or the prompt to take it (promptText);
    //  taken, the device's own transfer process runs; closedCallback gets Success when it was taken, else Cancelled
    public abstract class DifferentDeviceToolHandlerVM
    {
        protected readonly IDeviceInfo mDeviceInfo;
        protected readonly ToolDisplay mTool;
        private readonly Action<OverlayFinishTypes> mClosedCallback;
        private readonly string mPromptText;

        protected DifferentDeviceToolHandlerVM(ToolDisplay tool, IDeviceInfo deviceInfo, Action<OverlayFinishTypes> closedCallback, string promptText)
        {
            mTool = tool;
            mDeviceInfo = deviceInfo;
            mClosedCallback = closedCallback;
            mPromptText = promptText;
        }

        public void Launch()
        {
            Log.Write($"Tool {mTool.Id} of device location {mTool.ToolInfo.DeviceLocationID} scanned at device location {mDeviceInfo.DeviceLocation.Id}");
            // Derived checks append their reasons here; they are shown below the tool's name.
            var transferForbiddenReasons = new StringBuilder();
            if (!IsValidToTransfer(mTool, transferForbiddenReasons))
            {
                // A forbidden transfer reports Cancelled once the message is dismissed.
                new MessageOverlayVM(mTool.DisplayName + "\n" + transferForbiddenReasons, mDeviceInfo, () => mClosedCallback?.Invoke(OverlayFinishTypes.Cancelled)).Launch();
                return;
            }

            new DialogOverlayVM(mPromptText + "\n" + mTool.DisplayName, mDeviceInfo, accept =>
            {
                if (accept)
                {
                    // The transfer is launched before the callback, so the caller hears of success
                    // only after the transfer process has started.
                    LaunchTransferProcess();
                }
                mClosedCallback?.Invoke(accept ? OverlayFinishTypes.Success : OverlayFinishTypes.Cancelled);
            }, GUIStrings.Transfer).Launch();
        }

        protected abstract bool IsValidToTransfer(ToolDisplay tool, StringBuilder transferForbiddenReasons);

        protected abstract void LaunchTransferProcess();
    }
}
