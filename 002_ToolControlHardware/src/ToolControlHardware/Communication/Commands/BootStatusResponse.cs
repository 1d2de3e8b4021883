/*
 * Holds the lock board's boot status reply (boot mode, version, calculated and stored checksums),
 * which can be built from a payload of at least seven bytes and formatted for the log.
 */
namespace ToolControlHardware.Communication.Commands
{
    public class BootStatusResponse
    {
        /// <summary>
        /// Payload byte 0 is cast straight to this enum, so a byte other than 0 or 1 still gives a
        /// value, and LogInfo prints it as a number.
        /// </summary>
        public enum BootModeStatusValues : byte
        {
            BOOT_APP_RUNNING = 0,
            BOOT_STAY_IN_BOOT = 1,
        }

        public BootModeStatusValues BootModeStatus { get; }
        /// <summary>
        /// Each 16-bit field is two payload bytes, low byte first: bytes 1-2 for Version, then 3-4
        /// and 5-6 for the checksums; 0x34 then 0x12 gives 0x1234, logged as "1234" by the X4
        /// format.
        /// </summary>
        public int Version { get; }
        public int CalculatedChecksum { get; }
        public int StoredChecksum { get; }

        //-----------------------------------------------------------------------------------
        public BootStatusResponse(BootModeStatusValues status, int version, int calculatedChecksum, int storedChecksum)
        {
            BootModeStatus = status;
            Version = version;
            CalculatedChecksum = calculatedChecksum;
            StoredChecksum = storedChecksum;
        }

        //-----------------------------------------------------------------------------------
        public BootStatusResponse(byte[] payload)
            : this((BootModeStatusValues)payload[0], payload[1] | (payload[2] << 8), payload[3] | (payload[4] << 8), payload[5] | (payload[6] << 8))
        {
        }

        //-----------------------------------------------------------------------------------
        public string LogInfo() => $"{nameof(BootModeStatus)}={BootModeStatus}; {nameof(Version)}={Version:X4}; {nameof(CalculatedChecksum)}={CalculatedChecksum:X4}; {nameof(StoredChecksum)}={StoredChecksum:X4};";
    }
}
