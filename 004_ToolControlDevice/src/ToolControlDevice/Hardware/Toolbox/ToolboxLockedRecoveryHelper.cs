using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The toolbox locked by itself: the lock board is put in the locked mode again, retried through the lock fail dialog
    public class ToolboxLockedRecoveryHelper : ToolboxStateChanger
    {
        public ToolboxLockedRecoveryHelper(IDeviceInfo deviceInfo, ToolboxHardware toolboxHardware, Action<ConditionCodes> callback)
            : base(SystemModes.Lock, deviceInfo, toolboxHardware, false, true, false, callback)
        {
        }

        protected override void SendNewModeCommand()
        {
            mHal!.SendSetSystemMode(SystemModes.Lock, OnSendNewModeResult);
        }
    }
}
