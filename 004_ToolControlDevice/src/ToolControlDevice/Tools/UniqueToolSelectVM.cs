using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Tools
{
    //  One tool picked from the tools of a rolled up line; the callback gets it, or null when cancelled
    public class UniqueToolSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<ToolDisplay> mCallback;

        public UniqueToolSelectVM(string userInstructions, IDeviceInfo deviceInfo, ToolDisplayRollup rollup, Action<ToolDisplay> callback)
            : base(userInstructions, deviceInfo)
        {
            mCallback = callback;
            Tools = rollup.ToolDisplays;
            SelectCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => Select((ToolDisplay)x)
            };
        }

        public List<ToolDisplay> Tools { get; }
        public ICommand SelectCommand { get; }

        protected override bool FinishCommandCanExecute()
        {
            return false;
        }

        private void Select(ToolDisplay tool)
        {
            if (tool != null && !IsFinished)
            {
                base.FinishCommandExecute();
                mCallback?.Invoke(tool);
            }
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            mCallback?.Invoke(null);
        }
    }
}
