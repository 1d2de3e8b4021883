/*
 * A source of battery status updates that can also switch battery eject mode and report the
 * outcome as a condition code.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public interface IBatteryStatusProvider
    {
        bool SupportsBatterySystemReset { get; }

        event Action<BatteryControlStatus> BatteryStatusUpdated;

        void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback);
    }
}
