/*
 * Runs locker hardware start-up as a two-stage chain: it logs firmware versions, starts the
 * battery control board initializer, and starts the RFID reader initializer only if the battery
 * stage reports Success. The running stage is held in mCurrentInitializer. Its status messages are
 * forwarded through StatusUpdated until its result arrives, when the handler detaches them. The
 * result that ends the chain goes to the callback given to Start: a battery failure, or the RFID
 * result whether it succeeded or not.
 */
using System;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlDevice.Hardware.BaseClasses;
using GuiShared.Device.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.RfidReaders.ThingMagicReader;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public class Initializer : IHardwareInitializer
    {
        HwAbstractionLayer mHardwareResult;
        Action<ConditionInfo> mCallback;

        FirmwareVersions mVersionInfo;

        /// <summary>
        /// The stage now running, kept so its result handler can unsubscribe from its
        /// StatusUpdated; cleared to null when the chain finishes.
        /// </summary>
        IHardwareInitializer mCurrentInitializer;

        readonly WcfDeviceParameters mDeviceParameters;

        public event Action<string> StatusUpdated;
        
        public Initializer(HwAbstractionLayer buildTarget, WcfDeviceParameters deviceParameters)
        {
            mHardwareResult = buildTarget;
            mDeviceParameters = deviceParameters;
        }

        void OnInitializerStatusUpdated(string status)
        {
          StatusUpdated?.Invoke(status);
        }

        public void Start(Action<ConditionInfo> callback)
        {
            // Stored before any stage starts because FinishProcess reads it when a stage reports;
            // calling Start again replaces both the callback and the firmware info.
            mCallback = callback;
            
            mVersionInfo = new FirmwareVersions();
            Common.Log.Write(mVersionInfo.LogInfo());

            StartBatteryControlBoardInitialization();
        }

        void StartBatteryControlBoardInitialization()
        {
            mCurrentInitializer =
                new BatteryControlBoard.Initializer(mHardwareResult, mVersionInfo,
                    mDeviceParameters.RechargeableHardwareConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnBatteryControlBoardInitializationResult);
        }

        void OnBatteryControlBoardInitializationResult(ConditionInfo result)
        {
            // Unsubscribes before branching so that this stage's later status messages stop
            // reaching StatusUpdated once mCurrentInitializer points at the next stage.
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            if (result.Condition == ConditionCodes.Success)
            {
                StartRFIDReaderInitialization();
                return;
            }
            FinishProcess(result);
        }

        void StartRFIDReaderInitialization()
        {
            mCurrentInitializer =
              new RfidReaders.ThingMagicReader.Initializer(mHardwareResult, mDeviceParameters.RfidReadTimeMilliSecs,
                    mDeviceParameters.RfidReaderConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnRFIDReaderInitializationResult);
        }

        void OnRFIDReaderInitializationResult(ConditionInfo result)
        {
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            FinishProcess(result);
        }
        

        void InterrogateDoorState(ConditionInfo result)
        {
           
        }

        void OnInterrogateDoorStateResult(ConditionInfo result)
        {
           
        }

        void FinishProcess(ConditionInfo result)
        {
            // Drops the finished stage before reporting; a null callback is tolerated and the
            // result is then discarded.
            mCurrentInitializer = null;
            mCallback?.Invoke(result);
        }
    }
}
