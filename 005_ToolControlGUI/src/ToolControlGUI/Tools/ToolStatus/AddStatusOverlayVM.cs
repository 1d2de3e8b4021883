/*
 * Holds a status control, a tool ID card and a save-mode flag for an overlay, and hands 0 and the
 * finish callback to the base overlay. Its one command, CloseCommand, sets the finish type to
 * Submitted and then calls OnFinished, so closing this overlay always counts as a submit and never
 * as a cancel.
 */
using System;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.ToolStatus
{
    //  The status types of a tool shown over the screen: each choice sets, clears or undoes a status on the tool
    public class AddStatusOverlayVM : AbstractOverlayVM
    {
        public AddStatusOverlayVM(IDisplayManagerInfo info, AbstractToolStatusControlVM statusControl, ToolIdCardVM idCard, bool saveMode,
            Action<OverlayFinishTypes> onFinishedCallback)
            : base(info, 0, onFinishedCallback)
        {
            StatusControl = statusControl;
            IdCard = idCard;
            SaveMode = saveMode;

            CloseCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                ConditionLocations.AddStatusOverlay_CloseCommand,
                HandlerType.Feedback,
                true)
            {
                ExecuteDelegate = x =>
                {
                    // The finish type is set before OnFinished so that the finish handling sees
                    // Submitted.
                    FinishType = OverlayFinishTypes.Submitted;
                    OnFinished();
                }
            };
        }

        public AbstractToolStatusControlVM StatusControl { get; }

        public ToolIdCardVM IdCard { get; }

        public bool SaveMode { get; }

        public ICommand CloseCommand { get; }
    }
}
