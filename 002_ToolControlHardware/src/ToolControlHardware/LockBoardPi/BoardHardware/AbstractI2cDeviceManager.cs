/*
 * Serves as the base for devices on an I2C bus, giving each instance its own device handle on one
 * bus shared by all instances. Its reads and writes retry on I/O failures. The bus is created on
 * the first Connect unless UseBus supplied one; each Connect counts it up, and the Dispose that
 * brings the count to zero disposes it. Every bus operation runs inside one static lock, so
 * transfers from all devices are serialised and each is followed by a short busy-wait. Connect
 * also runs the optional reset line sequence through HardwareHelper.
 */
using System;
using System.Device.I2c;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    public abstract class AbstractI2cDeviceManager : IDisposable
    {
        virtual protected int ResetDuration_MS { get; } = 10;
        virtual protected int ResetRecoveryDuration_MS { get; } = 10;

        /// <summary>
        /// Static, so every derived device shares one bus; mConnectedCount tracks how many
        /// instances hold a device on it.
        /// </summary>
        private static I2cBus mController;
        private static int mConnectedCount;
        private I2cDevice mDevice;
        private readonly byte mAddress;
        private readonly Action mResetEngage;
        private readonly Action mResetRelease;
        private static readonly object mLockObject = new object();

        protected AbstractI2cDeviceManager(byte address, Action resetEngage = null, Action resetRelease = null)
        {
            mAddress = address;
            mResetEngage = resetEngage;
            mResetRelease = resetRelease;
        }

        #region IDisposable Support
        public void Dispose()
        {
            bool wasConnected = mDevice != null;
            if (mDevice != null) {
                mDevice.Dispose();
                mDevice = null;
            }

            lock (mLockObject) {
                if (wasConnected)
                    mConnectedCount--;
                // Runs even when this instance never connected, so disposing one while no other
                // device is counted also disposes a bus given through UseBus.
                if (mController != null && mConnectedCount <= 0) {
                    mController.Dispose();
                    mController = null;
                }
            }
        }
        #endregion

        #region I2C Helpers
        /// <summary>
        /// Takes effect only if called before the first Connect, since Connect keeps any bus
        /// already present.
        /// </summary>
        public static void UseBus(I2cBus bus)
        {
            lock (mLockObject) {
                mController = bus;
            }
        }

        public virtual async Task Connect()
        {
            mDevice = await Task.Run(() => {
                // Checked again inside the lock so that concurrent first connects create a single
                // bus.
                if (mController == null) {
                    lock (mLockObject) {
                        if (mController == null)
                            mController = I2cBus.Create(1);
                    }
                }
                return mController.CreateDevice(mAddress);
            });
            lock (mLockObject) {
                mConnectedCount++;
            }

            // Runs after the device exists; with no reset actions supplied it does nothing.
            Reset();
        }

        public virtual void Reset()
        {
            HardwareHelper.Reset(mResetEngage, mResetRelease, ResetDuration_MS, ResetRecoveryDuration_MS);
        }

        protected void DeviceWriteWithRetry(byte command, int nRetries = 2) => DeviceWriteWithRetry(command, new byte[] { }, nRetries);

        protected void DeviceWriteWithRetry(byte command, byte data, int nRetries = 2) => DeviceWriteWithRetry(command, new[] {data}, nRetries);

        protected void DeviceWriteWithRetry(byte command, byte[] writeBuffer, int nRetries = 2)
        {
            InvokeWithRetry(() => {
                // The command byte goes first: command 0x10 with data AA BB writes 10 AA BB, and
                // an empty buffer writes the command byte alone.
                var commandList = writeBuffer.ToList();
                commandList.Insert(0, command);
                mDevice.Write(commandList.ToArray());
            }, nRetries);
        }

        private void DeviceReadWithRetry(byte command, byte[] readBuffer, int nRetries = 2)
        {
            // Writes the command byte and then reads readBuffer.Length bytes in one combined
            // transfer.
            InvokeWithRetry(() => mDevice.WriteRead(new[] {command}, readBuffer), nRetries);
        }

        private void DeviceReadWithRetry(byte[] readBuffer, int nRetries = 2)
        {
            InvokeWithRetry(() => mDevice.Read(readBuffer), nRetries);
        }

        private void InvokeWithRetry(Action theAction, int nRetries = 2)
        {
            // nRetries counts extra attempts, so the default of 2 allows three tries; a negative
            // value makes no attempt and throws at once.
            while (nRetries >= 0) {
                lock (mLockObject) {
                    try {
                        theAction();
                        return;
                    } catch (COMException) {
                        nRetries--;
                        continue;
                    } catch (System.IO.FileNotFoundException) {
                        nRetries--;
                        continue;
                    } catch (System.IO.IOException) {
                        nRetries--;
                        continue;
                    } catch (Exception e) {
                        DisplayLogHelper.Add("I2C", e.ToString(), "-");
                        throw;
                    } finally {
                        //This can only be done within the lock. Lock has to be released before thread delay, otherwise we lock up the cam system by hogging
                        //the lock for an extended period.  THIS DELAY IS VITAL TO I2C STABILITY.  Forcibly trip the stopwatch a few times to kill some time.
                        var sw = new Stopwatch();
                        // The finally block runs on success, retry and rethrow alike, so every
                        // attempt holds the bus lock for at least 2 ms.
                        sw.Start();
                        do { } while (sw.ElapsedMilliseconds < 2);
                    }
                }
            }
            throw new Exception("Retry attempts exhausted");
        }

        public int ReadWord(byte command, int nRetries = 2)
        {
            var valueArray = new byte[2];
            DeviceReadWithRetry(command, valueArray, nRetries);
            // Little-endian: bytes 34 12 give 0x12 * 256 + 0x34 = 4660.
            return (valueArray[1] * 256) + valueArray[0];
        }

        protected byte ReadByte(byte command, int nRetries = 2)
        {
            var valueArray = new byte[1];
            DeviceReadWithRetry(command, valueArray, nRetries);
            return valueArray[0];
        }

        protected byte ReadByte(int nRetries = 2)
        {
            var valueArray = new byte[1];
            DeviceReadWithRetry(valueArray, nRetries);
            return valueArray[0];
        }

        /// <summary>
        /// Repeats the action until isVerified returns true, up to nRetries + 1 times; a null check
        /// accepts the first run. Exceptions from either delegate propagate, and the pair is not
        /// held under the bus lock as one unit.
        /// </summary>
        protected void InvokeWithVerification(Action theAction, Func<bool> isVerified, int nRetries = 2)
        {
            while (nRetries >= 0) {
                theAction();
                if (isVerified == null || isVerified())
                    return;
                nRetries--;
            }
            throw new Exception("Verification attempts exhausted");
        }
        #endregion
    }

    public static class HardwareHelper
    {
        /// <summary>
        /// Does nothing without an engage action. Otherwise it blocks the calling thread for both
        /// durations, for example 10 + 10 = 20 ms with the defaults, and negative durations count
        /// as zero.
        /// </summary>
        public static void Reset(Action engage, Action release, int resetDuration_ms, int recoveryDuration_ms)
        {
            if (engage != null) {
                if (release == null)
                    throw new ArgumentNullException("Release action cannot be null when engage action is not null");

                engage();
                Thread.Sleep(Math.Max(0, resetDuration_ms));
                release();
                Thread.Sleep(Math.Max(0, recoveryDuration_ms));
            }
        }
    }
}
