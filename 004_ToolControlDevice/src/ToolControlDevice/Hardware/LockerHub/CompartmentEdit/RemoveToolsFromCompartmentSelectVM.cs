using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    //  The tools to take out of their compartments (and, when they are transferred, off the device): chosen by touch or
    //  by scanning their tag or compartment; the callback gets the chosen tools, or null when the user cancels
    internal class RemoveToolsFromCompartmentSelectVM : AbstractLockerHubToolSelectVM
    {
        internal RemoveToolsFromCompartmentSelectVM(IDeviceInfo info, List<ToolDisplay> tools, Action<List<ToolDisplay>> callback, bool supportsScanToSelect)
            : base(info, GUIStrings.RemoveTool, tools, null, supportsScanToSelect, callback, 0)
        {
        }

        protected override void OnProcessedScanWillSelect()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.EZ_SelectingTool));
        }
    }
}
