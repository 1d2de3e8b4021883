/*
 * Declares what the device's screens call on their state manager beyond IStateManagerBase: the
 * hardware, tool list and monitor it holds, and whether it simulates hardware and supports log
 * out. It also declares the calls for special admin and diagnostics modes, reinitializing,
 * handling initialization errors and shutdown, which report their results through callbacks.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    //  The device's state manager as the device's screens use it
    public interface IStateManager : IStateManagerBase
    {
        IMainHwInterface HardwareInterface { get; }
        IAbstractToolInventoryListVM ToolListManager { get; }
        IDisposable HardwareMonitor { get; }
        bool IsSimulatedHardware { get; }
        bool SupportsLogout { get; }
        string LogOutMessage { get; }

        void SetSpecialAdminMode(WcfEmployee employee, bool isEnabled, bool keepOverlaysOpen = false, bool autoLogoutOverride = false);
        void StartSpecialDiagnosticsMode(Action<ConditionCodes> callback);
        void EndSpecialDiagnosticsMode();
        void Reinitialize();
        void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ConditionCodes> resultCallback);
        /// <summary>
        /// Shutdown reports its outcome through callback rather than a return value, so callers
        /// continue from there.
        /// </summary>
        void Shutdown(bool removePower, bool immediateLogout, bool emergencyShutdown, bool doNotWaitForLogoutDuringShutdown, Action<bool> callback);
        bool CancelShutdown();
    }
}
