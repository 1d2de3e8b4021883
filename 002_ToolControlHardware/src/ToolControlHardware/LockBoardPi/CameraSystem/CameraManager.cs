/*
 * Runs the UDP conversation with the camera system and drives its power, sleep and fast-boot
 * lines. A background task answers each received datagram with one byte carrying the current
 * system mode, after ProcessMessage has logged, forwarded or acted on it. OnSystemModeChanged
 * starts a mode change that stays pending until either the camera echoes the same mode, confirming
 * it, or the 5-second response timer reports a fault. The lock guards this pending state between
 * the receive task, the timer thread and callers. Camera power goes through one controller per
 * camera, numbered from 1, and each recorded state changes only after its controller call returns
 * without throwing.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Common;
using ToolBoxLockBoard;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using ToolControlHardware.LockBoardPi.PC_Communication;
using Timer = System.Timers.Timer;

namespace ToolControlHardware.LockBoardPi.CameraSystem
{
    public class CameraManager
    {
        private const string LOG_PREFIX = "CAM";

        private readonly object mLockObject = new object();
        /// <summary>
        /// Read by the receive task when building each reply; written under mLockObject by
        /// OnSystemModeChanged.
        /// </summary>
        private SystemModes mCurrentMode;
        private bool mIsModePending;
        private Action<bool> mSetFrontLeds;
        private CancellationTokenSource mCancelTokenSource;
        private Action<HardwareResponseCodes> mResponseCallback;
        private Timer mResponseTimer;
        private readonly Action<bool> mFastBootController;
        private Action<bool> mSleepController;
        private Action<bool>[] mPowerControllers;
        private bool[] mCameraStates;
        private bool mSleep;
        private bool mFastBoot;
        /// <summary>
        /// Volatile because the timer thread sets it while the thread blocked in WaitForCondition
        /// polls it.
        /// </summary>
        private volatile bool mHasTimedOut;

        public int Port { get; set; } = 11000;
        /// <summary>
        /// Replies go to the sender's address but on this port, which may differ from the port the
        /// datagram came from.
        /// </summary>
        public int ReplyPort { get; set; } = 11000;

        public CameraManager(Action<bool> sleepController, Action<bool>[] powerControllers, Action<bool> fastBootController)
        {
            mFastBootController = fastBootController;
            InitPower(sleepController, powerControllers);
        }

        #region Communication

        public void Start(Action<HardwareCommands, byte[]> sendCommandCallback, Action<bool> setFrontLeds)
        {
            StartCommunication(sendCommandCallback, setFrontLeds);
        }

        public void Dispose()
        {
            DisposeCommunication();
        }

        public void StartCommunication(Action<HardwareCommands, byte[]> sendCommandCallback, Action<bool> setFrontLeds)
        {
            mSetFrontLeds = setFrontLeds;
            // The timer is created here, so StartCommunication must run before
            // OnSystemModeChanged, which starts it.
            mResponseTimer = new Timer(5000);
            mResponseTimer.Elapsed += Timer_Elapsed;
            mCancelTokenSource = new CancellationTokenSource();
            var cancelToken = mCancelTokenSource.Token;
            // The task is neither awaited nor kept; it ends when DisposeCommunication cancels the
            // token.
            var cameraHardwareCmdProcessor = Task.Run(async () => {
                using (var udpClient = new UdpClient(Port)) {
                    while (!cancelToken.IsCancellationRequested)
                        try {
                            // WithCancellation lets DisposeCommunication end a receive that would
                            // otherwise wait indefinitely.
                            var udp_result = await udpClient.ReceiveAsync().WithCancellation(cancelToken);
                            // Any received datagram turns fast boot off, undoing what Wake turned
                            // on.
                            FastBootUpdate(false);

                            ProcessMessage(udp_result.Buffer, sendCommandCallback);
                            // Example: mode value 3 while a change is pending gives reply byte
                            // 0x83; once confirmed, the reply goes back to 0x03.
                            var response = (byte) mCurrentMode;
                            //Set MSB to high to indicate pending state
                            if (mIsModePending)
                                response |= 0x80;

                            var remote_endpoint = new IPEndPoint(udp_result.RemoteEndPoint.Address, ReplyPort);
                            if (mIsModePending)
                                DisplayLogHelper.Add(LOG_PREFIX, string.Format("{0} (PENDING)", mCurrentMode), new[] {response}, true);

                            await udpClient.SendAsync(new[] {response}, 1, remote_endpoint).WithCancellation(cancelToken);
                        } catch (Exception x) {
                            DisplayLogHelper.Add(LOG_PREFIX, x.ToString(), "-");
                        }
                }
            });
        }

        /// <summary>
        /// Shut down port listeners and release resources
        /// </summary>
        private void DisposeCommunication()
        {
            if (mCancelTokenSource != null) {
                mCancelTokenSource.Cancel();
                mCancelTokenSource.Dispose();
                mCancelTokenSource = null;
            }

            if (mResponseTimer != null) {
                mResponseTimer.Stop();
                mResponseTimer.Elapsed -= Timer_Elapsed;
                mResponseTimer.Dispose();
                mResponseTimer = null;
            }
        }

        private void ProcessMessage(byte[] message, Action<HardwareCommands, byte[]> sendCommandCallback)
        {
            // The first byte is the command and the rest is its data.
            var command = (CameraCommands) message[0];
            var data = new byte[message.Length - 1];
            Array.Copy(message, 1, data, 0, data.Length);

            if (command == CameraCommands.RequestMode) {
                // While a change is pending, a mode request is only logged and the caller's reply
                // carries the pending flag. When nothing is pending, the request takes no action
                // here and the reply alone answers it.
                if (mIsModePending) {
                    DisplayLogHelper.Add(LOG_PREFIX, command, string.Empty, data, false);
                    return;
                }
            } else if (command.IsPassthroughToPc()) {
                DisplayLogHelper.Add(LOG_PREFIX, command, string.Empty, data, false);
                if (sendCommandCallback != null)
                    sendCommandCallback.Invoke((HardwareCommands) command, data);
                return;
            } else if (command.IsSystemMode()) {
                // Command and mode enums are compared by numeric value. A match with a pending
                // change stops the timer, reports Success and clears the pending flag. A mismatch
                // is only logged, and the change stays pending.
                if ((int) command == (int) mCurrentMode) {
                    lock (mLockObject) {
                        if (mIsModePending) {
                            mResponseTimer.Stop();
                            DisplayLogHelper.Add(LOG_PREFIX, string.Format("{0} (CONFIRMED)", command), data, false);
                            mResponseCallback?.Invoke(HardwareResponseCodes.Success);
                            mIsModePending = false;
                            return;
                        }
                        DisplayLogHelper.Add(LOG_PREFIX, command.ToString(), data, false);
                    }
                } else {
                    DisplayLogHelper.Add(LOG_PREFIX, string.Format("{0} (EXPECTED {1})", command, mCurrentMode), data, false);
                    return;
                }
            } else if (command.IsDrawerStateChange()) {
                DisplayLogHelper.Add(LOG_PREFIX, command.ToString(), data, false);
                // The forwarded copy keeps the data bytes, replaces the first byte with the drawer
                // state derived from the command, and goes to the PC as BoxStatus.
                var messageWithStateData = new byte[message.Length];
                messageWithStateData[0] = command.GetDrawerStateData();
                Array.Copy(message, 1, messageWithStateData, 1, message.Length - 1);
                SetFrontLeds(command.IsFrontLedsOn());

                if (sendCommandCallback != null)
                    sendCommandCallback.Invoke(HardwareCommands.BoxStatus, messageWithStateData);
                return;
            } else if (command == CameraCommands.HardwareCommand_SetCameraPowerState) {
                var handler = new SetCameraPowerStateHandler(this);
                // The first five data bytes are skipped, so the handler's mode and camera bytes
                // are message bytes 6 and 7.
                handler.ProcessData(data.Skip(5).ToArray());

                DisplayLogHelper.Add(LOG_PREFIX, command, handler.LogData(), data, false);

                // The result is only logged; the reply byte sent back to the camera system does
                // not include it.
                var response = handler.Execute();
                DisplayLogHelper.Add(LOG_PREFIX, response.ToString(), "-");
                return;
            } else
                DisplayLogHelper.Add(LOG_PREFIX, string.Format("UNKNOWN COMMAND: {0}", message[0]), data, false);
        }

        public void OnSystemModeChanged(SystemModes mode, Action<HardwareResponseCodes> responseCallback)
        {
            lock (mLockObject) {
                // Only one change can be pending; a second request gets Busy and leaves the first
                // untouched.
                if (mIsModePending) {
                    responseCallback?.Invoke(HardwareResponseCodes.Busy);
                    return;
                }

                mResponseCallback = responseCallback;
                mCurrentMode = mode;
                mIsModePending = true;
                mResponseTimer.Start();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Fires about 5 seconds after OnSystemModeChanged if no echo has confirmed the mode.
            // The pending check inside the lock avoids a fault for a change confirmed just before.
            // mCurrentMode keeps the requested value, so replies go on reporting it without the
            // pending flag.
            mResponseTimer.Stop();
            lock (mLockObject)
                if (mIsModePending) {
                    mIsModePending = false;
                    mResponseCallback?.Invoke(HardwareResponseCodes.CameraFault);
                }
        }

        private void SetFrontLeds(bool isOn)
        {
            try {
                //Callback to turn on/off all front leds 
                mSetFrontLeds?.Invoke(isOn);
            } catch (Exception e) {
                DisplayLogHelper.Add(LOG_PREFIX, "SetFrontLeds: " + e.Message, "-");
            }
        }
        #endregion

        public void InitPower(Action<bool> sleepController, Action<bool>[] powerControllers)
        {
            mSleepController = sleepController;
            mPowerControllers = powerControllers;
            // The state array takes its length from the controller array, so camera numbers run
            // from 1 to powerControllers.Length.
            mCameraStates = new bool[powerControllers.Length];
        }

        public bool SetCamera(bool isOn, int camNum, bool suppressLogging = false)
        {
            // Example: with four controllers, camera 4 uses index 3, while camera 0 or 5 returns
            // false with no change.
            if (camNum <= 0 || camNum > mCameraStates.Length)
                return false;

            // Powering a camera on or off first takes the system out of sleep.
            if (mSleep)
                SleepUpdate(false);

            var index = camNum - 1;
            mPowerControllers[index](isOn);
            mCameraStates[index] = isOn;

            if (!suppressLogging)
                DisplayLogHelper.Add(LOG_PREFIX, string.Format("CAM{0} => {1}", camNum, isOn ? "ON" : "OFF"), "-");
            return true;
        }

        public void SetAllCameras(bool isOn)
        {
            // Each camera is set without its own log line, and one summary line is written
            // instead.
            for (var i = 1; i <= mCameraStates.Length; i++)
                SetCamera(isOn, i, true);
            DisplayLogHelper.Add(LOG_PREFIX, "ALL CAMS => " + (isOn ? "ON" : "OFF"), "-");
        }

        public void Sleep()
        {
            FastBootUpdate(false);
            SleepUpdate(true);
        }

        public void Wake(Action<HardwareResponseCodes> callback = null)
        {
            // Fast boot is turned on only when coming out of sleep, and stays on until the next
            // datagram or Sleep turns it off.
            if (mSleep)
                FastBootUpdate(true);
            var result = SleepUpdate(false);
            if (callback != null)
                callback(result);
        }

        private HardwareResponseCodes SleepUpdate(bool isSleep)
        {
            try {
                // mSleep changes only when the controller call succeeds, so after a failure it
                // still shows the last good state.
                mSleepController(isSleep);
                DisplayLogHelper.Add(LOG_PREFIX, string.Format("mSleep: {0} => {1}", mSleep, isSleep), "-");
                mSleep = isSleep;
                return HardwareResponseCodes.Success;
            } catch (Exception e) {
                DisplayLogHelper.Add(LOG_PREFIX, "SleepUpdate failed: " + e.Message, "-");
                return HardwareResponseCodes.CameraSleepFailed;
            }
        }

        public void WaitForSleep(Action<HardwareResponseCodes> callback)
        {
            WaitForCondition(() => mSleep, callback, HardwareResponseCodes.StateChangeFailure, 5000);
        }

        public void WaitForPowerDown(Action<HardwareResponseCodes> callback)
        {
            WaitForCondition(() => mCameraStates.All(s => s == false), callback, HardwareResponseCodes.StateChangeFailure, 5000);
        }

        public void WaitForCondition(Func<bool> isConditionMet, Action<HardwareResponseCodes> callback, HardwareResponseCodes timeoutCode,
            int timeout_ms = 5000)
        {
            // Blocks the calling thread, polling every 50 ms, until the condition holds or the
            // timer sets mHasTimedOut. The flag is an instance field, so overlapping waits on one
            // manager share it.
            mHasTimedOut = false;
            var timer = new Timer { Interval = timeout_ms };
            timer.Elapsed += timedOut;
            timer.Start();

            while (!mHasTimedOut && !isConditionMet())
                Thread.Sleep(50);
            timer.Stop();
            timer.Elapsed -= timedOut;
            timer.Dispose();
            timer = null;

            // The condition is checked once more, so a condition met just as the timer fired still
            // reports Success.
            if (isConditionMet())
                callback?.Invoke(HardwareResponseCodes.Success);
            else
                callback?.Invoke(timeoutCode);

            //Documentation for Elapsed does not specify whether the Elapsed event is raised on the thread calling Start(), Stop() or on a separate thread.
            //As a side-effect of calling Stop() -> Dispose(), the Elapsed event may be raised multiple times irregardless of how many immediate
            //subsequest calls are made to Start() and Stop().  This may be caused by SynchronizingObject being null.  Attempts to add the current
            //thread as the SynchronizingObject did not change this behavior.
            void timedOut(object sender, ElapsedEventArgs args) => mHasTimedOut = true;
        }

        private void FastBootUpdate(bool isFastBoot)
        {
            try {
                // Skipping an unchanged state avoids calling the controller and logging on every
                // datagram. mFastBoot is updated only after the controller succeeds, so a failed
                // change is tried again on the next call.
                if (isFastBoot == mFastBoot)
                    return;

                mFastBootController(isFastBoot);
                DisplayLogHelper.Add(LOG_PREFIX, string.Format("{0} = {1}", nameof(isFastBoot), isFastBoot), "-");
                mFastBoot = isFastBoot;
            } catch (Exception e) {
                DisplayLogHelper.Add(LOG_PREFIX, "FastBootUpdate failed: " + e.Message, "-");
            }
        }
    }
}
