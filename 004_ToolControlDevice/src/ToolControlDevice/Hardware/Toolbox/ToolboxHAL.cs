/*
 * Implements the toolbox hardware layer over a LockBoardPiHW reached at a fixed address and port.
 * GetInitializer must run first: it stores the battery config and loads the camera calibration
 * list before returning a ToolboxInitializer for this object. CreateLockBoard builds the lock
 * board with that stored config, so it must come after GetInitializer. Most providers are read
 * through the current LockBoard, so they are null until a board exists and again after Dispose.
 */
using System;
using System.Collections.Generic;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockBoard_PI;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.LockBoard_PI;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  The smart toolbox's hardware layer over its lock board program (LockBoardPiHW on the board's socket)
    public class ToolboxHAL : IToolboxHAL, IDisposable
    {
        private readonly string mAddress;
        private readonly int mPort;
        private readonly IBatteryStatusProvider mBatteryStatusMock;
        private BatteryControlConfig mBatteryConfig;

        public LockBoardPiHW LockBoard { get; private set; }

        public IDrawerStateChangeEventProvider DrawerStateChangeProvider => LockBoard?.DrawerStateChangeEventProvider;
        public ILockStatusProvider LockStatusInterface => LockBoard?.LockStatusProvider;
        /// <summary>
        /// A battery provider passed to the constructor replaces the lock board's own provider,
        /// even when a board is present.
        /// </summary>
        public IBatteryStatusProvider BatteryStatusInterface => mBatteryStatusMock ?? LockBoard?.BatteryStatusProvider;
        public IHardwareCommandExecuter SetSystemModeInterface => LockBoard;
        public List<CameraCalibrationData> CameraCalibrationDataSet { get; private set; } = new List<CameraCalibrationData>();
        public bool SupportsSetSystemMode => LockBoard != null;
        public string HwInfo => $"Lock board PI {mAddress}:{mPort}";

        public ToolboxHAL(string address, int port, IBatteryStatusProvider batteryStatusMock)
        {
            mAddress = address;
            mPort = port;
            mBatteryStatusMock = batteryStatusMock;
        }

        //------------------------------------------------------------------------------------------
        public void SendSetSystemMode(SystemModes newMode, Action<CommandResults> callback)
        {
            // With no lock board, LockBoard is null and this call throws; SupportsSetSystemMode
            // reports whether a board is present.
            LockBoard.SendCommandToDevice(new SetSystemModeCommand(newMode, callback));
        }

        //------------------------------------------------------------------------------------------
        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            mBatteryConfig = (BatteryControlConfig)deviceParameters.RechargeableHardwareConfig;
            // The calibration list is replaced from the camera calibration data file each time an
            // initializer is requested.
            CameraCalibrationDataSet = XmlReaderSafe.ReadFromXmlFile<List<CameraCalibrationData>>(new FileTypesLocator(FileTypes.CameraCalibrationData, true).FullPath);
            return new ToolboxInitializer(this);
        }

        //------------------------------------------------------------------------------------------
        internal HardwareInterface CreateLockBoard()
        {
            // Any previous board is disposed before the new one replaces it, so repeated
            // initialization keeps only one board open; the caller gets the new raw interface.
            LockBoard?.Dispose();
            var hwInterface = new HardwareInterface(mAddress, mPort);
            LockBoard = new LockBoardPiHW(hwInterface, mBatteryConfig);
            return hwInterface;
        }

        //------------------------------------------------------------------------------------------
        public void Dispose()
        {
            LockBoard?.Dispose();
            // Clearing the reference makes SupportsSetSystemMode false and the board-backed
            // providers null after disposal.
            LockBoard = null;
        }
    }
}
