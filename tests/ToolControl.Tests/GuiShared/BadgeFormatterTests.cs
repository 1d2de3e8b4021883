/*
 * Deserializes one 24-bit format of free text and bit slices, then checks the badge text it builds
 * from three raw bytes, with and without the hardware options.
 */
using GuiShared.BadgeScanners;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  Formats as the badge format file the device downloads defines them; bytes hold the bits least significant first
    public class BadgeFormatterTests
    {
        private const string FORMAT = "{'EnforceBitCount':true,'ExpectedBitCount':24,'Slices':[{'FreeText':'FC'},"
            + "{'StartBit':16,'BitCount':8,'FixedDigits':4},{'FreeText':'-'},{'StartBit':4,'BitCount':12,'IsHexFormat':true}]}";

        [Fact]
        public void RawBits_BecomeTheBadgeTextOfTheSlices()
        {
            var formatter = BadgeFormatterSerialization.DeserializeFromString(FORMAT);
            // Read least significant byte first, the bytes give 0xAB1234. Bits 16-23 are 0xAB =
            // 171, padded to "0171"; bits 4-15 are 0x123, written in hex.
            Assert.Equal("FC0171-123", formatter.GetFormattedBadge(new byte[] { 0x34, 0x12, 0xAB }, 24));
        }

        [Fact]
        public void WrongBitCount_IsRefused_AndHardwareOptionsApplyBeforeSlicing()
        {
            var formatter = BadgeFormatterSerialization.DeserializeFromString(FORMAT);
            // 26 bits against an enforced 24 gives null.
            Assert.Null(formatter.GetFormattedBadge(new byte[] { 0x34, 0x12, 0xAB }, 26));

            formatter.ReverseBytes = true;
            // Reversed, the bytes give 0x3412AB: 0x34 = 52 gives "0052", and bits 4-15 give "12A".
            Assert.Equal("FC0052-12A", formatter.GetFormattedBadge(new byte[] { 0x34, 0x12, 0xAB }, 24, applyHardwareOptions: true));
            formatter.ReverseBytes = false;
            formatter.InvertBits = true;
            // Inverted, the value is 0x54EDCB: 0x54 = 84 and 0xEDC.
            Assert.Equal("FC0084-EDC", formatter.GetFormattedBadge(new byte[] { 0x34, 0x12, 0xAB }, 24, applyHardwareOptions: true));
        }
    }
}
