/*
 * Manages a two-port I2C GPIO expander on top of a base class that supplies the retrying write,
 * the byte read and the reset timing. After each write to an output or configuration register, a
 * cached copy for that port is updated. Change computes new output levels from this cache rather
 * than reading the chip, so the cache must stay in step with the hardware. LogInfo reads most
 * registers of both ports from the chip and returns them as text. Port values index the cache
 * arrays directly.
 */
using System;
using System.Text;
using ToolControlHardware.LockBoardPi.BoardHardware;

namespace ToolControlHardware.LockBoardPi.IO_Expander
{
    public class PCAL6416A : AbstractI2cDeviceManager
    {
        private readonly object mLockObject = new object();

        /// <summary>
        /// The base class uses these for reset handling: 10 ms for the reset pulse and 10 ms for
        /// the recovery wait.
        /// </summary>
        protected override int ResetDuration_MS { get; } = 10;
        protected override int ResetRecoveryDuration_MS { get; } = 10;

        enum Commands
        {
            InputPort0 = 0x00,
            InputPort1 = 0x01,

            OutputPort0 = 0x02,
            OutputPort1 = 0x03,

            PolarityInversionPort0 = 0x04,
            PolarityInversionPort1 = 0x05,

            ConfigurationPort0 = 0x06,
            ConfigurationPort1 = 0x07,

            OutputDriveStrengthPort0A = 0x40,
            OutputDriveStrengthPort0B = 0x41,
            OutputDriveStrengthPort1A = 0x42,
            OutputDriveStrengthPort1B = 0x43,

            InputLatchRegisterPort0 = 0x44,
            InputLatchRegisterPort1 = 0x45,

            PullUpPullDownEnablePort0 = 0x46,
            PullUpPullDownEnablePort1 = 0x47,

            PullUpPullDownSelectionPort0 = 0x48,
            PullUpPullDownSelectionPort1 = 0x49,

            InterruptMaskPort0 = 0x4A,
            InterruptMaskPort1 = 0x4B,

            InterruptStatusPort0 = 0x4C,
            InterruptStatusPort1 = 0x4D,


            OutputPortConfiguration = 0x4F
        }

        public enum Ports
        {
            Port0 = 0,
            Port1 = 1
        }

        /// <summary>
        /// Both caches start at 0xFF, so until Output is called for a port, Change assumes every
        /// pin of that port is currently high.
        /// </summary>
        private readonly byte[] mPortConfig = new byte[] { 0xFF, 0xFF, 0xFF };
        private readonly byte[] mPortOutput = new byte[] { 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// The base class receives two actions. The first calls the reset pin callback with false
        /// and the second calls it with true.
        /// </summary>
        public PCAL6416A(byte address, Action<bool> resetPinAction) : base(address, () => resetPinAction?.Invoke(false), () => resetPinAction?.Invoke(true)) { }

        public void Configure(Ports port, byte config)
        {
            Commands command;
            switch (port)
            {
                case Ports.Port0:
                    command = Commands.ConfigurationPort0;
                    break;

                case Ports.Port1:
                    command = Commands.ConfigurationPort1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Invalid Port");
            }

            // The cache is updated only after the write returns, so a write that throws leaves the
            // cached configuration unchanged.
            DeviceWriteWithRetry((byte)command, config);
            mPortConfig[(int)port] = config;
        }

        /// <summary>
        /// With set true, the pinMask bits go high and the differentialPinMask bits go low; with
        /// set false the roles swap. For example, cached output 0xF0 with set true, pinMask 0x01
        /// and differentialPinMask 0x10 gives 0xE1.
        /// </summary>
        public void Change(bool set, Ports port, byte pinMask, byte differentialPinMask = 0x00)
        {
            if (set == true)
            {
                Change(port, pinMask, differentialPinMask);
            }
            else
            {
                Change(port, differentialPinMask, pinMask);
            }
        }

        private void Change(Ports port, byte setPinMask, byte clearPinMask)
        {
            lock (mLockObject)
            {
                // Set bits are applied before clear bits, so a pin in both masks ends up low. The
                // lock makes reading the cache, writing and updating the cache one step for
                // concurrent Change calls.
                Output(port, (byte)((mPortOutput[(int)port] | setPinMask) & (~clearPinMask)));
            }
        }

        public void Output(Ports port, byte newOutput)
        {
            Commands command;
            switch (port)
            {
                case Ports.Port0:
                    command = Commands.OutputPort0;
                    break;

                case Ports.Port1:
                    command = Commands.OutputPort1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Invalid Port");
            }

            DeviceWriteWithRetry((byte)command, newOutput);
            // The cache is written only after a successful write, and Change relies on it as the
            // current output state.
            mPortOutput[(int)port] = newOutput;

        }


        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine(LogInfo_CombinedPorts(Commands.ConfigurationPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InputLatchRegisterPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InputPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InterruptMaskPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.InterruptStatusPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.OutputDriveStrengthPort0A, true));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.OutputPort0));
            // This register has no per-port pair, so it is read once and printed in decimal.
            sb.AppendLine($"{Commands.OutputPortConfiguration}: {ReadByte(Commands.OutputPortConfiguration)}");
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PolarityInversionPort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PullUpPullDownEnablePort0));
            sb.AppendLine(LogInfo_CombinedPorts(Commands.PullUpPullDownSelectionPort0));
            return sb.ToString();
        }

        /// <summary>
        /// Relies on each port-1 register directly following its port-0 register in the enum, so
        /// command + 1 is port 1. For the drive-strength group, four consecutive registers are read
        /// as two bytes per port. The name drops its last five characters, so ConfigurationPort0 is
        /// shown as Configuration.
        /// </summary>
        private string LogInfo_CombinedPorts(Commands command, bool twoByte = false)
        {
            var sb = new StringBuilder();
            var name = command.ToString().Substring(0, command.ToString().Length - 5);
            if (twoByte == false)
            {
                // Hex values are printed without padding, so 0x05 appears as 5.
                sb.Append($"{name}: P0={ReadByte(command):X}; P1={ReadByte(command + 1):X};");
            }
            else
            {
                sb.Append($"{name}: P0={ReadByte(command):X} {ReadByte(command + 1):X}; P1={ReadByte(command + 2):X} {ReadByte(command + 3):X};");
            }
            return sb.ToString();
        }

        private byte ReadByte(Commands command)
        {
            return ReadByte((byte)command);
        }
    }
}
