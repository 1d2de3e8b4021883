// Stand-in for a KSZ8895 Ethernet switch on SPI0 (/dev/spidev0.0 and 0.1): keeps the registers
// written with the switch's write command (0x02, register, data...).
using System;
using System.Device.Spi;

namespace ToolControlHardware.Stubs
{
    public class StandInKsz8895 : SpiDevice
    {
        private const byte WRITE_COMMAND = 0x02;

        public byte[] Registers { get; } = new byte[256];

        public override SpiConnectionSettings ConnectionSettings { get; }

        public StandInKsz8895(SpiConnectionSettings settings)
        {
            ConnectionSettings = settings;
        }

        public override void Write(ReadOnlySpan<byte> buffer)
        {
            if (buffer.Length > 2 && buffer[0] == WRITE_COMMAND)
            {
                buffer.Slice(2).CopyTo(Registers.AsSpan(buffer[1]));
            }
        }

        public override void Read(Span<byte> buffer) => throw new NotSupportedException();

        public override void TransferFullDuplex(ReadOnlySpan<byte> writeBuffer, Span<byte> readBuffer) => throw new NotSupportedException();
    }
}
