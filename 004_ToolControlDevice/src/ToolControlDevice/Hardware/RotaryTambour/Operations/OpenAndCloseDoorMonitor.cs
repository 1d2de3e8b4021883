using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using System.Threading;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Common;
using Common.EventAggregator.Events;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    /// <summary>
    /// Door state machine. STEP 0 and 0.5 read the initial state, 1 and 2 unlock, 3 and 4 poll
    /// until the door reads open consistently, 5 and 6 relock, and 7 and 8 poll until it reads
    /// closed. Results arrive only through DoorStateChangedEvent and HardwareErrorEvent. Each
    /// hardware command is retried once; a second consecutive failure raises HardwareErrorEvent.
    /// </summary>
    public class OpenAndCloseDoorMonitor : System.IDisposable
    {
        /// <summary>
        /// Budget of open-status replies after an unlock. With the door reading closed, the 25th
        /// reply raises FailedToOpen after 24 sleeps of 50 ms, about 1.2 s plus command time.
        /// </summary>
        private const int UNLOCK_POLL_LIMIT = 25;
        /// <summary>
        /// Checked as counter-- &gt; 0, so 3 means four consecutive open readings: 3, 2, 1 and 0
        /// pass, and the reading at 0 confirms.
        /// </summary>
        private const int REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES = 3;
        /// <summary>
        /// Applied only after an open reading or a failed read in STEP 8, after which six
        /// consecutive closed readings are needed. Otherwise the counter is still -1 from STEP 4,
        /// so the first closed reading settles the state.
        /// </summary>
        private const int REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES = 5;

        private readonly IDisplayManagerBase mInfo = null;
        private readonly IRotaryTambourController mHw = null;
        /// <summary>
        /// Shared by every step and cleared by any successful reply, so the retry-once rule counts
        /// consecutive failures across steps.
        /// </summary>
        private bool mLastCommandFailed = false;
        private int mRemainingExpectedResponsesToRead = 0;
        /// <summary>
        /// Set when OpenDoor must learn the door state first; STEP 0.5 then unlocks only if the
        /// door reads closed.
        /// </summary>
        private bool mRequestedUnlockPending = false;
        private int mUnlockPollsLeft = UNLOCK_POLL_LIMIT;
        /// <summary>
        /// Set by diagnostics mode and by Dispose. The status-reply handlers return without sending
        /// another command, which ends any running poll chain.
        /// </summary>
        private bool mSuspendPollingForDiagnosticsMode = false;
        private readonly object mLockObject = new object();
        private bool mLastModeWasDiagnostics = false; // track mode changes into and out of diagnostics

        /// <summary>
        /// Null means unknown: before the first status reply and after entering diagnostics.
        /// </summary>
        public System.Nullable<bool> DoorIsOpen { get; private set; } = null;

        public event System.Action<bool> DoorStateChangedEvent;

        public event System.Action<ToolControlSystem.ConditionInfo> HardwareErrorEvent;

        public OpenAndCloseDoorMonitor(IDisplayManagerBase deviceInfo, IRotaryTambourController hw)
        {
            mInfo = deviceInfo;
            mHw = hw;

            mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Subscribe(OnDeviceOperatingModeChanged, ThreadOption.BackgroundThread, true);

            // The door state is read at construction, and a door found open is relocked.
            CheckForInitialDoorStatus();
        }

        public void Dispose()
        {
            // Any running poll chain stops at its next reply.
            mSuspendPollingForDiagnosticsMode = true;
            mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Unsubscribe(OnDeviceOperatingModeChanged);
        }

        /// <summary>
        ///     Begin transaction to retrieve an drawer on a tambour device.  
        ///     <para/>
        ///     The door will be unlocked if not already open, and will be re-locked once it has been seen open
        /// </summary>
        public void OpenDoor()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor, mInfo,
                delegate
                {
                    lock (mLockObject)
                    {
                        // Polling is allowed again for this transaction.
                        mSuspendPollingForDiagnosticsMode = false;
                    }
                    if (mHw == null)
                    {
                        HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareNotInitialized, ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor));
                        return;
                    }
                    else if (DoorIsOpen == null)
                    {
                        // Coming from diagnostics, the door is unlocked directly without first
                        // reading its state.
                        if (mLastModeWasDiagnostics)
                        {
                            // if we came from diagnostics we need to unlock (was not unlocked on DoorOperationStart)
                            Unlock(); // this will check door status for opening before moving on (STEP 4|5|6|7)
                        }
                        else
                        {
                            // need to check what the current state is before op to deter manipulation on power cycle
                            mRequestedUnlockPending = true; // set up post-op handler to issue Unlock() if the first response from the door is requesting close
                            CheckForInitialDoorStatus();
                        }
                    }
                    else if (!DoorIsOpen.Value)
                    {
                        // unlock and wait for it to open and close again
                        Unlock(); // this will check door status for opening before moving on
                    }
                    else
                    {
                        // door is currently open (from a cancelled prior transaction), report it as open
                        DoorStateChangedEvent?.Invoke(true);
                    }
                },
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor));
                }
            );
        }

        /// <summary>
        ///     STEP 0.25  For new transaction
        /// </summary>
        private void Unlock()
        {
            // Reset on every unlock, including the retry after a failed unlock reply.
            mUnlockPollsLeft = UNLOCK_POLL_LIMIT;
            SendCommandToHardware(new MoveDoorLatchCommand(OnUnlockResponse, false));  // STEP 1
        }

        /// <summary>
        ///     STEP 2
        /// </summary>
        private void OnUnlockResponse(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse, mInfo,
                delegate
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        // Four consecutive open readings are required before the door counts as
                        // open.
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                        CheckDoorOpenStatus();  // STEP 3
                    }
                    else
                    {
                        if (mLastCommandFailed)
                        {
                            HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse));
                        }
                        else
                        {
                            mLastCommandFailed = true;
                            Unlock();
                        }
                    }
                },
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse));
                }
            );
        }

        /// <summary>
        ///     STEP 3
        /// </summary>
        private void CheckDoorOpenStatus()
        {
            SendCommandToHardware(new GetDoorStatusCommand(OnCheckDoorOpenStatusResponse));
        }

        /// <summary>
        ///     STEP 4
        /// </summary>
        private void OnCheckDoorOpenStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnCheckDoorOpenStatusResponse, mInfo,
                delegate
                {
                    // Decremented before the suspend check and on open readings too, but checked
                    // only when the door reads closed.
                    mUnlockPollsLeft--;
                    lock (mLockObject)
                    {
                        if (mSuspendPollingForDiagnosticsMode)
                        {
                            Log.Write(Log.Type.Console, "Cancelled polling for diagnostics mode or dispose");
                            return;
                        }
                    }
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        if (isOpen == true)
                        {
                            //
                            // Repeat status check several times to confirm a consistent state
                            // between relative coder and open status.  
                            // Failures are occasionally seen where open status is returned as true before relative coder has confirmed movement
                            //
                            // check needed but adding confirmation delay
                            if (mRemainingExpectedResponsesToRead-- > 0)
                            {
                                // continue checking the door
                                Thread.Sleep(50);
                                CheckDoorOpenStatus();
                                return;
                            }
                            // The counter is now -1, which STEP 8 relies on unless it resets it.
                            SetDoorIsOpenState(true);
                            RelockDoorLatch();  // STEP 5
                        }
                        else
                        {
                            //
                            // the door can open in the middle of the check sequence 
                            // (causing some false readings) and the operator might close the 
                            // door to react to an alarm, which will cause the discrepancy I was 
                            // chasing if I let it execute.  Also in this scenario, the count is 
                            // not reset so it will attempt to close the door via the relock command 
                            // almost immediately.
                            mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                            // A closed reading restarts the confirmation count, so open readings
                            // must be consecutive.
                            if (mUnlockPollsLeft > 0)
                            {
                                Thread.Sleep(50);
                                CheckDoorOpenStatus();
                            }
                            else
                            {
                                HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.FailedToOpen, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckDoorOpenStatusResponse));
                            }
                        }
                    }
                    else
                    {
                        // A failed read also restarts the confirmation count.
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                        if (mLastCommandFailed)
                        {
                            HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckDoorOpenStatusResponse));
                        }
                        else
                        {
                            mLastCommandFailed = true;
                            CheckDoorOpenStatus();
                        }
                    }
                },
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckDoorOpenStatusResponse));
                }
            );
        }

        /// <summary>
        ///     STEP 5
        /// </summary>
        private void RelockDoorLatch()
        {
            // True locks and false unlocks. Used by STEP 5, by STEP 0.5 when the door is found
            // open, and when leaving diagnostics.
            SendCommandToHardware(new MoveDoorLatchCommand(OnDoorLockedResult, true));
        }

        /// <summary>
        ///     STEP 6
        /// </summary>
        private void OnDoorLockedResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult, mInfo,
                delegate
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        CheckDoorClosedStatus();  // STEP 7
                    }
                    else if (mLastCommandFailed)
                    {
                        HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult));
                    }
                    else
                    {
                        mLastCommandFailed = true;
                        SendCommandToHardware(new MoveDoorLatchCommand(OnDoorLockedResult, true));
                    }
                }, 
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult));
                }
            );
        }

        /// <summary>
        ///     STEP 7
        /// </summary>
        private void CheckDoorClosedStatus()
        {
            SendCommandToHardware(new GetDoorStatusCommand(OnPollForClosedDoorStatusResponse));
        }

        /// <summary>
        ///     STEP 8 - WAIT FOR DOOR TO CLOSE WITH SEVERAL RETRIES
        /// </summary>
        private void OnPollForClosedDoorStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnPollForClosedDoorStatusResponse, mInfo,
                delegate
                {
                    lock (mLockObject)
                    {
                        if (mSuspendPollingForDiagnosticsMode)
                        {
                            Log.Write(Log.Type.Console, "Cancelled polling for diagnostics mode");
                            return;
                        }
                    }
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        if (isOpen == false)
                        {
                            //
                            // Repeat status check several times to confirm a consistent state
                            // between relative coder and open status.  
                            // Failures are occasionally seen where close status is returned as true before relative coder has confirmed return home
                            if (mRemainingExpectedResponsesToRead-- > 0)
                            {
                                // still wanting to check for the door now being closed
                                Thread.Sleep(100);
                                // Confirmation reads while closed are spaced 100 ms apart.
                                CheckDoorClosedStatus();
                            }
                            else
                            {
                                SetDoorIsOpenState(false);
                            }
                        }
                        else
                        {
                            //
                            // the door can open in the middle of the check sequence 
                            // (causing some false readings) and the operator might close the 
                            // door to react to an alarm, which will cause the discrepancy I was 
                            // chasing if I let it execute.  Also in this scenario, the count is 
                            // not reset so it will attempt to close the door via the relock command 
                            // almost immediately.
                            mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES;
                            // No poll limit: while the door reads open this polls every 250 ms
                            // until it closes, a read fails twice, or polling is suspended.
                            Thread.Sleep(250);
                            CheckDoorClosedStatus();
                        }
                    }
                    else
                    {
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES;
                        if (mLastCommandFailed)
                        {
                            HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnPollForClosedDoorStatusResponse));
                        }
                        else
                        {
                            mLastCommandFailed = true;
                            CheckDoorClosedStatus();
                        }
                    }
                }, 
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OnPollForClosedDoorStatusResponse));
                }
            );
        }

        private void SetDoorIsOpenState(bool newDoorIsOpenState)
        {
            lock (mLockObject)
            {
                // While suspended, state changes are dropped and no event fires. The event is
                // raised while mLockObject is held.
                if (!mSuspendPollingForDiagnosticsMode)
                {
                    DoorIsOpen = newDoorIsOpenState;
                    DoorStateChangedEvent?.Invoke(newDoorIsOpenState);
                }
            }
        }

        /// <param name="command"></param>
        private void SendCommandToHardware(AbstractRotaryTambourCommand command)
        {
            // With no controller the command is dropped, its callback never runs, and the chain
            // stops silently.
            mHw?.SendCommandToDevice(command);
        }

        private void OnDeviceOperatingModeChanged(DeviceOperatingModes newMode)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnDeviceOperatingModeChanged, mInfo,
                delegate 
                {
                    // Entering diagnostics forgets the door state, so an OpenDoor call while still
                    // in diagnostics takes the direct Unlock branch.
                    if (newMode == DeviceOperatingModes.DeviceUnderDiagnosticControl) // moving into diagnostics
                    {
                        lock (mLockObject)
                        {
                            mLastModeWasDiagnostics = true;
                            mSuspendPollingForDiagnosticsMode = true;
                            DoorIsOpen = null; // don't have knowledge of its state yet (locked or unlocked)
                        }
                    }
                    else
                    {     
                        lock (mLockObject)
                        {
                            // Leaving diagnostics relocks and runs STEP 6 to 8, so DoorIsOpen
                            // becomes false once the door is seen closed.
                            if (mLastModeWasDiagnostics) // moving out of diagnostics
                            {
                                mSuspendPollingForDiagnosticsMode = false;
                                mLastModeWasDiagnostics = false;
                                RelockDoorLatch();
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        ///     STEP 0
        /// </summary>
        private void CheckForInitialDoorStatus()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_CheckInitialDoorStatus, mInfo,
                delegate
                {
                    SendCommandToHardware(new GetDoorStatusCommand(OnCheckInitialDoorStatusResponse)); 
                },
                null
            );
        }

        /// <summary>
        ///     STEP 0.5
        /// </summary>
        private void OnCheckInitialDoorStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse, mInfo,
                delegate
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        // The state is published before the relock. If the door is open, a pending
                        // unlock request stays set and the door is relocked instead.
                        SetDoorIsOpenState(isOpen);
                        if (isOpen)
                        {
                            RelockDoorLatch();
                        }
                        else
                        {
                            if (mRequestedUnlockPending)
                            {
                                mRequestedUnlockPending = false;
                                Unlock();
                            }
                        }
                    }
                    else if (mLastCommandFailed)
                    {
                        HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse));
                    }
                    else
                    {
                        mLastCommandFailed = true;
                        CheckForInitialDoorStatus();
                    }
                }, 
                delegate
                {
                    HardwareErrorEvent?.Invoke(new ToolControlSystem.ConditionInfo(ConditionCodes.HardwareCommandFailed, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse));
                }
            );
        }
    }
}
