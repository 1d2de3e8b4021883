/*
 * Lists the rollup's tools and finishes only through SelectCommand: the finish command never runs,
 * and a selection stores the tool and finishes the overlay. The callback fires once, on the
 * overlay's first finish, with the tool if it was submitted.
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
    //  One tool picked from the tools of a rolled up line; the callback gets it, or null when the overlay ends otherwise
    public class UniqueToolSelectVM : AbstractStandardDeviceOverlayVM
    {
        private readonly Action<ToolDisplay> mCallback;
        private ToolDisplay mSelectedTool;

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
            // The usual finish button stays disabled; picking a tool is the only way to submit.
            return false;
        }

        private void Select(ToolDisplay tool)
        {
            // A null parameter is ignored and the overlay stays open.
            if (tool != null)
            {
                mSelectedTool = tool;
                base.FinishCommandExecute();
            }
        }

        protected override void OnFinished()
        {
            // Read before the base call so the callback runs only for the first finish.
            bool wasFinished = IsFinished;
            base.OnFinished();
            if (!wasFinished)
            {
                mCallback?.Invoke(FinishType == OverlayFinishTypes.Submitted ? mSelectedTool : null);
            }
        }
    }
}
