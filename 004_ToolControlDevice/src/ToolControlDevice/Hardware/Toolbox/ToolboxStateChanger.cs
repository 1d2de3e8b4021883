/*
 * Puts the toolbox in the given mode for one caller and reports a single ConditionCodes result
 * through the callback. The overridden hooks are the steps the base class calls:
 * SendNewModeCommand sends the mode through the toolbox hardware, and both ResultReceived and
 * CancelInternal end in Finish. Finish takes and clears the callback under the shared lock, so
 * only the first result reaches the caller.
 */
using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The toolbox put in a mode through its hardware (ToolboxHardware.SendModeCommand): a log in's unlock, a log out's lock;
    //  a failure is retried through the lock fail dialog, with the buttons the caller allows
    public class ToolboxStateChanger : AbstractToolBoxStateChanger
    {
        private readonly SystemModes mMode;
        private Action<ConditionCodes> mCallback;

        public ToolboxStateChanger(SystemModes newMode, IDeviceInfo deviceInfo, ToolboxHardware toolboxHardware, bool allowShutdown, bool allowContinueWithError, bool allowCancel, Action<ConditionCodes> callback)
            : base(newMode, deviceInfo, allowShutdown, allowContinueWithError, allowCancel, toolboxHardware)
        {
            mMode = newMode;
            mCallback = callback;
        }

        protected override bool CheckPrecondition()
        {
            // Returns false once Finish has run and set mFinished.
            return !mFinished;
        }

        protected override void Setup()
        {
        }

        protected override void SendNewModeCommand()
        {
            mToolboxHardware!.SendModeCommand(mMode, OnSendNewModeResult);
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            Finish(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            // Continue-with-error reports InitContinueRequested, which the log in treats as a
            // bypassed hardware step; a plain cancel reports OperationCancelled.
            Finish(continueWithError ? ConditionCodes.InitContinueRequested : ConditionCodes.OperationCancelled);
        }

        private void Finish(ConditionCodes result)
        {
            lock (mLockingObject)
            {
                // Setting mFinished and swapping the callback to null under mLockingObject turns a
                // second Finish, such as a late result after a cancel, into a no-op for the
                // caller.
                mFinished = true;
                var callback = mCallback;
                mCallback = null;
                callback?.Invoke(result);
            }
        }
    }
}
