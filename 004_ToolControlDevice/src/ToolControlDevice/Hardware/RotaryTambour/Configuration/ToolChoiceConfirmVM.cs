/*
 * Overlay that shows one rolled-up tool for confirmation and reports the user's answer through the
 * callback: true after Finish, false after Cancel, each once the base handling has run.
 */
using System;
using GuiShared;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Shared;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration;

public class ToolChoiceConfirmVM : AbstractStandardDeviceOverlayVM
{
    private readonly Action<bool> mCallback;

    public ToolChoiceConfirmVM(string userInstructions, IDisplayManagerInfo info, ToolDisplayRollup toolToConfirm, Action<bool> callback)
        : base(userInstructions, info)
    {
        ToolToConfirm = toolToConfirm;
        mCallback = callback;
    }

    public ToolDisplayRollup ToolToConfirm { get; }

    /// <summary>
    /// Finish is always enabled, since nothing has to be filled in before confirming.
    /// </summary>
    protected override bool FinishCommandCanExecute()
    {
        return true;
    }

    protected override void FinishCommandExecute()
    {
        base.FinishCommandExecute();
        mCallback?.Invoke(true);
    }

    protected override void CancelCommandExecute()
    {
        base.CancelCommandExecute();
        mCallback?.Invoke(false);
    }
}
