using System;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using ToolControlDevice.Hardware.BaseClasses;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi;
using ToolControlSystem;
using ToolControlSystem.Enums;
using HardwareInterface = ToolControlDevice.Hardware.LockBoard_PI.HardwareInterface;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    //  Starts a locker's battery-control board through the lock board program on this machine: connects, then asks for
    //  the door's state; the hardware layer gets the board's batteries, door and system power
    public class Initializer : IHardwareInitializer
    {
        private const int CONNECT_TIMEOUT_MILLISECONDS = 10000;
        private const string LOCK_BOARD_ADDRESS = "localhost";

        private readonly ILockerHalBatteryControlBoard mHal;
        private readonly FirmwareVersions mVersions;
        private readonly BatteryControlConfig mConfig;
        private readonly object mLock = new object();
        private OneShotTimer mConnectTimer;
        private HardwareInterface mConnection;
        private BatteryControlHW mBoard;
        private Action<ConditionInfo> mCallback;

        public event Action<string> StatusUpdated;

        public Initializer(ILockerHalBatteryControlBoard hal, FirmwareVersions versions, int config)
        {
            mHal = hal;
            mVersions = versions;
            mConfig = (BatteryControlConfig)config;
        }

        //------------------------------------------------------------------------------------------
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            var port = new LockBoardSettings().Port;
            mVersions.BatteryControlBoard = $"{LOCK_BOARD_ADDRESS}:{port}";
            StatusUpdated?.Invoke(mVersions.BatteryControlBoard);
            mConnection = new HardwareInterface(LOCK_BOARD_ADDRESS, port);
            mBoard = new BatteryControlHW(mConnection, mConfig);
            mConnection.ConnectionChangedEvent += OnConnectionChanged;
            mConnectTimer = new OneShotTimer(OnConnectTimeout, CONNECT_TIMEOUT_MILLISECONDS);
            mConnectTimer.Start();
            mConnection.StartConnecting();
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectionChanged(ICommandExchanger connection, bool isConnected)
        {
            if (!isConnected || !StopWaiting())
            {
                return;
            }
            mBoard.DoorStatusProvider.DoorStatusRequest(result =>
            {
                if (result != CommandResults.Success)
                {
                    Finish(ConditionCodes.HardwareCommandFailed);
                    return;
                }
                mHal.BatteryStatusInterface = mBoard.BatteryStatusProvider;
                mHal.DoorStatusInterface = mBoard.DoorStatusProvider;
                mHal.SystemPowerControllerInterface = mBoard;
                Finish(ConditionCodes.Success);
            });
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectTimeout()
        {
            if (StopWaiting())
            {
                Log.Write(Log.Type.Error, $"{mVersions.BatteryControlBoard}: no connection");
                Finish(ConditionCodes.ControlBoardNotConnected);
            }
        }

        //------------------------------------------------------------------------------------------
        private bool StopWaiting()
        {
            lock (mLock)
            {
                if (mConnectTimer == null)
                {
                    return false;
                }
                mConnectTimer.Dispose();
                mConnectTimer = null;
                mConnection.ConnectionChangedEvent -= OnConnectionChanged;
                return true;
            }
        }

        //------------------------------------------------------------------------------------------
        private void Finish(ConditionCodes result)
        {
            if (result != ConditionCodes.Success)
            {
                mBoard.Dispose();
            }
            mCallback?.Invoke(new ConditionInfo(result, ConditionLocations.HWAbstractionException));
        }
    }
}
