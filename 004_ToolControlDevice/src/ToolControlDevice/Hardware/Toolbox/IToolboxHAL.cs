/*
 * Describes the toolbox hardware layer that ToolboxHardware works through. It offers providers for
 * drawer changes, lock status and battery status, the command executer for system mode and the
 * camera calibration list. It also has a factory for the initializer that starts it all from the
 * device parameters.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The smart toolbox's hardware layer: its lock board (system mode, locks, drawer sensing) and its cameras' calibration
    public interface IToolboxHAL
    {
        IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; }
        ILockStatusProvider LockStatusInterface { get; }
        IBatteryStatusProvider BatteryStatusInterface { get; }
        IHardwareCommandExecuter SetSystemModeInterface { get; }
        List<CameraCalibrationData> CameraCalibrationDataSet { get; }
        /// <summary>
        /// When false, ToolboxHardware skips its system-mode commands and reports NONE instead.
        /// </summary>
        bool SupportsSetSystemMode { get; }
        string HwInfo { get; }

        void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback);
        IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters);
    }
}
