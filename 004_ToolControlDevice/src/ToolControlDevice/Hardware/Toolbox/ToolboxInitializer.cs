using System;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware;
using ToolControlDevice.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  Starts the toolbox's lock board: connects to the board program, then reads whether the box is unlocked
    public class ToolboxInitializer : IHardwareInitializer
    {
        private const int CONNECT_TIMEOUT_MILLISECONDS = 10000;

        private readonly ToolboxHAL mHal;
        private readonly object mLock = new object();
        private OneShotTimer mConnectTimer;
        private ICommandExchanger mConnection;
        private Action<ConditionInfo> mCallback;

        public event Action<string> StatusUpdated;

        public ToolboxInitializer(ToolboxHAL hal)
        {
            mHal = hal;
        }

        //------------------------------------------------------------------------------------------
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            StatusUpdated?.Invoke(mHal.HwInfo);
            mConnection = mHal.CreateLockBoard();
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
            mHal.LockBoard.SendCommandToDevice(new GetLockStateCommand((result, isLocked, chained) =>
            {
                if (result != CommandResults.Success)
                {
                    Finish(ConditionCodes.HardwareCommandFailed);
                    return;
                }
                if (!isLocked)
                {
                    mHal.LockStatusInterface.WasUnlockedAtStartupSticky = true;
                }
                Finish(ConditionCodes.Success);
            }));
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectTimeout()
        {
            if (StopWaiting())
            {
                Log.Write(Log.Type.Error, $"{mHal.HwInfo}: no connection");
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
            mCallback?.Invoke(new ConditionInfo(result, ConditionLocations.ToolboxInitializer));
        }
    }
}
