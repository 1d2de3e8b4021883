/*
 * Base for overlays that show rollup options: the constructor stores the device info and finish
 * text, creates a command that restarts the inactivity timer, and last asks the derived class to
 * build the options from the given tools.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools
{
    //  The tools shown rolled up, one option per master tool (BuildOptions); finishText names the finish button
    public abstract class AbstractToolDisplayRollupSelectVM<T> : AbstractStandardDeviceOverlayVM where T : ToolDisplayRollup
    {
        protected readonly IDeviceInfo mDeviceInfo;

        protected AbstractToolDisplayRollupSelectVM(string userInstructions, List<ToolDisplay> toolDisplays, IDeviceInfo deviceInfo,
            int inactivityTimeoutSeconds, string finishText = null, Action<OverlayFinishTypes> closedCallback = null)
            : base(userInstructions, deviceInfo, inactivityTimeoutSeconds: inactivityTimeoutSeconds, closedCallback: closedCallback)
        {
            mDeviceInfo = deviceInfo;
            FinishText = finishText;
            // Lets a view restart the overlay's inactivity timeout through a binding.
            ResetInactivityTimerCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ResetInactivityTimerCommand)
            {
                ExecuteDelegate = x => ResetInactivityTimer()
            };
            // Called from the base constructor, so an override runs before the derived
            // constructor's own body and must not rely on fields that body sets.
            Options = BuildOptions(toolDisplays);
        }

        public List<T> Options { get; }
        public string FinishText { get; }
        public ICommand ResetInactivityTimerCommand { get; }

        protected abstract List<T> BuildOptions(List<ToolDisplay> toolDisplays);
    }
}
