using System;
using System.Collections.Generic;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.DropOff
{
    //  The tools and personal tools to drop off, for the logged in employee or, by an agent, for the target employee;
    //  the callback gets the chosen ones, or null when the user cancels
    public class ToolDropOffSelectVM : ToolSelectVM<IDropOffToolDisplay>
    {
        public ToolDropOffSelectVM(List<IDropOffToolDisplay> candidates, WcfEmployee targetEmployee, ToolDisplayCache toolDisplayCache,
            WcfDropOffDeviceLogInInfo loggedInInfo, IDeviceInfo info, Action<List<IDropOffToolDisplay>> callback)
            : base(info, GetTitle(targetEmployee, loggedInInfo), toolDisplayCache?.PrimaryHeaderGetter() ?? GUIStrings.Tools, GUIStrings.SelectedItems,
                GUIStrings.Accept, candidates, 0, null, callback)
        {
        }

        private static string GetTitle(WcfEmployee targetEmployee, WcfDropOffDeviceLogInInfo loggedInInfo)
        {
            return targetEmployee != null && targetEmployee.Id != loggedInInfo?.Employee?.Id
                ? GUIStrings.DropOff + ": " + targetEmployee.DisplayName
                : GUIStrings.DropOff;
        }

        protected override bool FinishCommandCanExecute()
        {
            return SelectedCollection.Count > 0 && base.FinishCommandCanExecute();
        }
    }
}
