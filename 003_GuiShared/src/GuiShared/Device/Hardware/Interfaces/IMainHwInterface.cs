/*
 * The device's main hardware as session code uses it: start-up, log in and log out, securing,
 * battery eject mode and shutdown. Each of these operations returns nothing and gives its outcome
 * to a callback, mostly as a ConditionCodes value. The menu providers are plain actions.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IMainHwInterface
    {
        bool IsSimulator { get; }
        bool SupportsLogin { get; }
        bool SupportsLogout { get; }
        string HwInfo { get; }
        List<ConditionInfo> AdditionalConditions { get; }
        Action SystemChangesMenuProvider { get; }
        Action TroubleshootingMenuProvider { get; }

        void Initialize(Action<ConditionInfo> resultCallback);
        void LogIn(Action<ConditionCodes> resultCallback);
        void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false);
        void SecureHardware(Action<ConditionCodes> resultCallback);
        void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback);
        void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback);
    }
}
