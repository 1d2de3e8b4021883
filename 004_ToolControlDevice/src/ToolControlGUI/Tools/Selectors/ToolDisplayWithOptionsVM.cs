/*
 * Overlay that shows a tool with a message, a prompt and one button per option, and runs the
 * chosen option's own command. Select acts only if that command can execute for the option's
 * screen object; it then marks the overlay submitted and finishes it before executing the command.
 * Cancel ends the overlay with HardCancel and the finish type Cancelled, and is available only
 * when showCancel is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Selectors
{
    //  A tool with a message and a button per choice: choosing one closes the overlay and runs the choice;
    //  the finished callback hears how the overlay ended (a choice: submitted)
    public class ToolDisplayWithOptionsVM : AbstractOverlayVM
    {
        public ToolDisplayWithOptionsVM(string message, string prompt, IDisplayManagerInfo info, ToolDisplay tool, List<ScreenObjectSelectorDisplay> options,
            int inactivityTimeoutSeconds = 0, bool showCancel = false, Action<OverlayFinishTypes> finishedCallback = null)
            : base(info, inactivityTimeoutSeconds, finishedCallback)
        {
            Message = message;
            Prompt = prompt;
            Tool = tool;
            // A null options list becomes an empty one, so the view shows no buttons.
            Options = options ?? new List<ScreenObjectSelectorDisplay>();
            SelectCommand = info.CommandFactory.Create(x => Select((ScreenObjectSelectorDisplay)x), ConditionLocations.SelectCommand,
                HandlerType.DisplayOverlay_Background, true, true, true);
            CancelCommand = info.CommandFactory.Create(x => HardCancel(OverlayFinishTypes.Cancelled), ConditionLocations.CancelCommand,
                HandlerType.DisplayOverlay_Background, true, showCancel);
        }

        public string Message { get; }
        public string Prompt { get; }
        public ToolDisplay Tool { get; }
        public List<ScreenObjectSelectorDisplay> Options { get; }
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        private void Select(ScreenObjectSelectorDisplay option)
        {
            // An option whose command refuses is ignored, and the overlay stays open.
            if (option.SelectCommand.CanExecute(option.ScreenObject))
            {
                FinishType = OverlayFinishTypes.Submitted;
                OnFinished();
                option.SelectCommand.Execute(option.ScreenObject);
            }
        }
    }
}
