/*
 * Implements the locker's main hardware on top of an ILockerHAL. Initialize runs the layer's
 * initializer, keeps its result, installs the battery mock if one was given and subscribes to
 * battery and door events. LogIn clears the door flag and unlocks the door, or sends a failed
 * start to the device's error handling. Door events then track whether the door was opened. On the
 * next close while an employee is logged in, the tags are read and compared with the stored tool
 * states, issues and returns are recorded, and readiness for logout is published. Securing and
 * logging out report success at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControl.Database;
using ToolControl.Database.Update;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.GuiUpdaters;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.BaseClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    //  The RFID locker as the device's main hardware: its hardware layer (battery-control board and RFID reader); a log in unlocks the door;
    //  the door locks itself when closed, and a door closed after it was opened since the log in, while someone is logged in, reads the tags against the tools' last state and ends the session
    public class LockerHardware : IMainHwInterface
    {
        /// <summary>
        /// Seconds passed to the layer's Shutdown when power is to be removed; otherwise 0 is
        /// passed.
        /// </summary>
        private const int REMOVE_POWER_SECONDS = 30;
        private readonly IBatteryStatusProvider mBatteryStatusMock;
        /// <summary>
        /// Set by any report of an open door and cleared by LogIn and by each processed close, so
        /// one opening leads to at most one tag read.
        /// </summary>
        private bool mDoorOpenedSinceLogIn;

        public IDeviceInfo Info { get; }
        public ILockerHAL HardwareLayer { get; }
        public WcfDeviceParameters DeviceParameters => Info.DeviceParameters;
        public ConditionInfo InitializeResult { get; private set; }
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

        public bool IsSimulator => false;
        public bool SupportsLogin => true;
        public bool SupportsLogout => false;
        public string HwInfo => "RFID locker " + DeviceParameters.RfidReaderConfig;
        public Action SystemChangesMenuProvider => null;
        public Action TroubleshootingMenuProvider => () => new TagInterfaceRepair(Info, HardwareLayer, null).Launch();

        public LockerHardware(IDeviceInfo info, ILockerHAL hardwareLayer, IBatteryStatusProvider batteryStatusMock)
        {
            Info = info;
            HardwareLayer = hardwareLayer;
            mBatteryStatusMock = batteryStatusMock;
        }

        //------------------------------------------------------------------------------------------
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            // The callback runs for a failed start too. LogIn later reads InitializeResult to
            // decide whether the door may be unlocked.
            HardwareLayer.GetInitializer(DeviceParameters).Start(result =>
            {
                InitializeResult = result;
                if (mBatteryStatusMock != null)
                {
                    // In test mode, the mock replaces whatever battery provider the initializer
                    // set, before the events are wired, so battery events come from the mock.
                    HardwareLayer.BatteryStatusInterface = mBatteryStatusMock;
                }
                if (HardwareLayer.BatteryStatusInterface != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription if
                    // Initialize runs more than once.
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnBatteryStatusUpdated;
                    HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnBatteryStatusUpdated;
                }
                if (HardwareLayer.DoorStatusInterface != null)
                {
                    HardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdated;
                    HardwareLayer.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdated;
                }
                resultCallback(result);
            });
        }

        //------------------------------------------------------------------------------------------
        //  A log in unlocks the door through the battery-control board; a hardware that did not start asks the user first
        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            mDoorOpenedSinceLogIn = false;
            // Any condition other than NONE from the start sends the log in to
            // HandleInitializeError with AdditionalConditions, and the door is not unlocked here.
            if (InitializeResult.Condition != ConditionCodes.NONE)
            {
                Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
                return;
            }
            // The unlock result is mapped: Success becomes NONE, and any other command result is
            // logged and becomes HardwareCommandFailed.
            HardwareLayer.DoorStatusInterface.UnlockDoor(result =>
            {
                if (result != CommandResults.Success)
                {
                    Log.Write(Log.Type.Error, $"Locker door unlock: {result}");
                }
                resultCallback(result == CommandResults.Success ? ConditionCodes.NONE : ConditionCodes.HardwareCommandFailed);
            });
        }

        //------------------------------------------------------------------------------------------
        private void OnBatteryStatusUpdated(BatteryControlStatus status)
        {
            // Battery updates are republished unchanged as a BatteryStatusUpdatedEvent on the
            // device's event manager.
            Info.EventManager.GetEvent<GuiShared.Events.BatteryStatusUpdatedEvent>().Publish(status);
        }

        //------------------------------------------------------------------------------------------
        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            // Any report of a door that is not closed marks it opened, even before a log in,
            // because LogIn clears the flag anyway.
            if (!status.IsClosed)
            {
                mDoorOpenedSinceLogIn = true;
                return;
            }
            // A close is ignored unless the door was opened since the last log in or processed
            // close, an employee is logged in and a tag reader exists. In these ignored cases no
            // logout event is published.
            if (!mDoorOpenedSinceLogIn || !Info.IsEmployeeLoggedIn || HardwareLayer.TagReaderInterface == null)
            {
                return;
            }
            // The flag is cleared before reading, so repeated close reports without a new opening
            // do not read the tags again.
            mDoorOpenedSinceLogIn = false;
            var hadToolUpdates = false;
            try
            {
                var readSet = HardwareLayer.TagReaderInterface.ReadTags();
                List<ToolTagStateData> previousState;
                using (var connection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    connection.Open();
                    // The stored state lists the tagged tools of this device location, each with
                    // its tool id, tag and issued flag. The connection is closed before the tags
                    // are processed.
                    previousState = new IssuedToolDb(connection).GetTaggedToolStatesOfDevice(Info.EventInfo.DeviceLocationId)
                        .Select(t => new ToolTagStateData { ID = t.ToolId, Tag = t.Tag, Issued = t.Issued }).ToList();
                }
                // ProcessTools takes the read set and the stored states; its ToolsToIssue and
                // ToolsToReturn lists decide whether anything changed.
                var results = ToolProcessor.ProcessTools(readSet, previousState);
                Log.Write(results.LogInfo());
                hadToolUpdates = results.ToolsToIssue.Count > 0 || results.ToolsToReturn.Count > 0;
                if (hadToolUpdates)
                {
                    // Changes are written under the logged in employee's id, and only when at
                    // least one tool is to be issued or returned.
                    new ToolChangeLocalUpdater(results.GetUpdateList(Info.EventInfo, Info.DbConnectionString), Info.EventInfo, Info.UserDefinedFieldCache)
                        .Execute(Info.CurrentEmployee.Id, Info.EventManager, Info.DbConnectionString);
                }
            }
            catch (Exception e)
            {
                // A failure in reading, database access or updating is logged and leaves
                // hadToolUpdates as it stood at that point, so the logout event still follows.
                Log.Write(e);
            }
            // Published after every processed close, whether or not tools changed or an error
            // occurred; the value is true only when changes were found.
            Info.EventManager.GetEvent<Events.RfidHardwareReadyForLogout>().Publish(hadToolUpdates);
        }

        //------------------------------------------------------------------------------------------
        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            // The locker has nothing to secure, so success is reported at once.
            resultCallback(ConditionCodes.NONE);
        }

        //------------------------------------------------------------------------------------------
        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes, object> resultCallback, bool suppressAlertWarning = false)
        {
            // Logout needs no hardware work: it reports NONE and hands back the monitor it was
            // given.
            resultCallback(ConditionCodes.NONE, hardwareMonitor);
        }

        //------------------------------------------------------------------------------------------
        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // Goes straight to the layer's battery provider, which in test mode is the mock
            // installed by Initialize.
            HardwareLayer.BatteryStatusInterface.SetBatteryEjectMode(isEjectMode, isUserRequest, resultCallback);
        }

        //------------------------------------------------------------------------------------------
        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // With removePower, the layer gets REMOVE_POWER_SECONDS (30); otherwise it gets 0.
            HardwareLayer.Shutdown(removePower ? REMOVE_POWER_SECONDS : 0, emergencyShutdown, callback);
        }
    }
}
