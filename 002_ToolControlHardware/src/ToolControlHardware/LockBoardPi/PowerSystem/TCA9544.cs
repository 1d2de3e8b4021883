/*
 * Drives a four-channel SMBus switch. Switch writes the control byte for the wanted channel,
 * optionally reads it back to verify it, and caches the channel so repeated requests skip the bus.
 * The cache is cleared on failure so the next call writes again, and Reset reapplies the cached
 * channel once the base reset has run.
 */
using System;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
    public class TCA9544 : AbstractI2cDeviceManager
    {
        protected override int ResetDuration_MS { get; } = 10; //  The device will not power up when this reset is high (active).
        protected override int ResetRecoveryDuration_MS { get; } = 10; //  The chip spec indicates that 1.0uS is required, so this is massive overkill. It can be reduced to many millis as empirically determined.

        /// <summary>
        /// resetPinAction(false) and resetPinAction(true) become the two reset callbacks given to
        /// the base class, in that order.
        /// </summary>
        public TCA9544(byte address, Action<bool> resetPinAction) : base(address, () => resetPinAction(false), () => resetPinAction(true))
        {
        }

        //-----------------------------------------------------------------------------------
        const byte COMMAND_MASK = 7;
        //-----------------------------------------------------------------------------------
        enum Commands
        {
            /// <summary>
            /// Each control value is 0x04 plus the channel number.
            /// </summary>
            Channel0 = 0x04,
            Channel1 = 0x05,
            Channel2 = 0x06,
            Channel3 = 0x07
        }
        /// <summary>
        /// -1 means the channel is unknown, so the next Switch call always writes.
        /// </summary>
        private int mCurrentChannel = -1;
        //-----------------------------------------------------------------------------------
        public void Switch(int channel, bool retry=true, bool force = false, bool verify = true)
        {
            // A matching cached channel skips the bus entirely unless force is set.
            if (!force && channel == mCurrentChannel)
            {
                return;
            }
            Commands command;
            switch (channel)
            {
                case 0:
                    command = Commands.Channel0;
                    break;
                case 1:
                    command = Commands.Channel1;
                    break;
                case 2:
                    command = Commands.Channel2;
                    break;
                case 3:
                    command = Commands.Channel3;
                    break;
                default:
                    // An invalid channel throws before the cache is touched.
                    throw new ArgumentOutOfRangeException("Invalid channel");
            }
            // The cache is updated before the write; the catch below resets it to -1 if the write
            // or verification fails.
            mCurrentChannel = channel;
            try
            {
                if (verify)
                {
                    if (retry)
                    {
                        // Passes 2 to the write, the readback and the verification, where
                        // retry=false passes 0; the readback keeps its low three bits, so a read
                        // of 0xF6 matches channel 2's 0x06.
                        InvokeWithVerification(
                            () => DeviceWriteWithRetry((byte)command, 2),
                            () => (ReadByte(2) & COMMAND_MASK) == (byte)command,
                            2);
                    }
                    else
                    {
                        InvokeWithVerification(
                            () => DeviceWriteWithRetry((byte)command, 0),
                            () => (ReadByte(0) & COMMAND_MASK) == (byte)command,
                            0);
                    }
                }
                else
                {
                    // Without verification the byte is written and the switch state is not read
                    // back.
                    if (retry)
                    {
                        DeviceWriteWithRetry((byte)command, 2);
                    }
                    else
                    {
                        DeviceWriteWithRetry((byte)command, 0);
                    }
                }
            }
            catch
            {
                // Forgetting the channel makes the next Switch call rewrite it even when the same
                // channel is asked for.
                mCurrentChannel = -1;
                throw;
            }
        }

        public override void Reset()
        {
            // After the base reset, force is needed because the cache still equals the channel;
            // verification stays on by default.
            base.Reset();
            // With no known channel there is nothing to restore.
            if (mCurrentChannel != -1)
            {
                Switch(mCurrentChannel, retry:false, force: true);
            }
        }
    }
}
