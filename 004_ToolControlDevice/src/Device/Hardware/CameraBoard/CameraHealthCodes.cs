/*
 * Codes for camera board health values, grouped by their high nibble. The 0x0_ codes cover
 * identity: firmware, the serial number split into LSB and MSB halves, and board version. The 0x1_
 * codes cover voltage, current and temperature monitors. The 0x2_ codes cover camera status
 * halves, drawer training, sync test and option flags. The 0x3_ codes cover drawer open and close
 * speeds.
 */
namespace ToolControlDevice.Hardware.CameraBoard
{
    public enum CameraHealthCodes
    {
        Reserved                  = 0x00,
        FirmwareVersion           = 0x01,
        SerialNumberLSB           = 0x02,
        SerialNumberMSB           = 0x03,
        BoardVersion              = 0x04,
        C3_3VMonitor              = 0x10,
        C1_8VMonitor              = 0x11,
        C1_2VMonitor              = 0x12,
        CameraVDDMonitor          = 0x13,
        CameraVAAMonitor          = 0x14,
        CameraVCCTOMonitor        = 0x15,
        C3_3VCurrentMonitorHigh   = 0x16,
        C1_2VDSPMonitor           = 0x17,
        Temperature               = 0x18,
        CameraStatusLow           = 0x20,
        CameraStatusHigh          = 0x21,
        DrawerTrainingStatus      = 0x22,
        SyncTestFlags             = 0x23,
        OptionEnableFlags         = 0x24,
        DrawerOpenSpeed           = 0x30,
        DrawerCloseSpeed          = 0x31
    }
}
