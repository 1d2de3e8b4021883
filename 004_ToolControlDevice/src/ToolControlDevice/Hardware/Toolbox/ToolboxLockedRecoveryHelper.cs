using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The toolbox locked by itself: the lock board is put in the locked mode again, retried through the lock fail dialog
    public class ToolboxLockedRecoveryHelper : AbstractToolBoxStateChanger
    {
        private Action<ConditionCodes> mCallback;

        public ToolboxLockedRecoveryHelper(IDeviceInfo deviceInfo, ToolboxHardware toolboxHardware, Action<ConditionCodes> callback)
            : base(SystemModes.Lock, deviceInfo, false, true, false, toolboxHardware)
        {
            mCallback = callback;
        }

        protected override bool CheckPrecondition()
        {
            return !mFinished;
        }

        protected override void Setup()
        {
        }

        protected override void ResultReceived(ConditionCodes result)
        {
            Finish(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            Finish(continueWithError ? ConditionCodes.InitContinueRequested : ConditionCodes.OperationCancelled);
        }

        private void Finish(ConditionCodes result)
        {
            lock (mLockingObject)
            {
                mFinished = true;
                var callback = mCallback;
                mCallback = null;
                callback?.Invoke(result);
            }
        }
    }
}
