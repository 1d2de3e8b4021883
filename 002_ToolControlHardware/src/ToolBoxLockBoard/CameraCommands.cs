/*
 * Decodes the first byte of a camera's UDP message to the lock board. The enum reuses the
 * SystemModes and HardwareCommands numbers, so one byte compares directly against either, and adds
 * three camera-only messages from 0x40. The extensions sort a command into a system-mode
 * confirmation, one of three messages for the PC, or a drawer change, and derive the drawer state
 * byte and the front LED state from it.
 */
using ToolControlHardware.Communication.Commands;

namespace ToolBoxLockBoard
{
    //  First byte of a message a camera sends the lock board over UDP
    public enum CameraCommands : byte
    {
        // system mode confirmations, numbered as SystemModes
        Production = (byte)SystemModes.Production,
        MaintenanceUnlocked = (byte)SystemModes.MaintenanceUnlocked,
        MaintenanceLocked = (byte)SystemModes.MaintenanceLocked,
        Suspend = (byte)SystemModes.Suspend,
        Sleep = (byte)SystemModes.Sleep,
        Powerdown = (byte)SystemModes.Powerdown,

        // numbered as HardwareCommands: the low byte of a wrapped command, or a message passed to the PC
        HardwareCommand_SetCameraPowerState = (byte)HardwareCommands.SetCameraPowerState,
        CameraHealth = (byte)HardwareCommands.CameraHealth,
        BadDrawerScanFault = (byte)HardwareCommands.BadDrawerScanFault,
        ReportErrorState = (byte)HardwareCommands.ReportErrorState,

        /// <summary>
        /// Camera-only messages: their numbers come from neither SystemModes nor HardwareCommands,
        /// so keep them clear of both ranges.
        /// </summary>
        RequestMode = 0x40,
        DrawerOpened = 0x41,
        DrawersClosed = 0x42,
    }

    /// <summary>
    /// IsSystemMode tests &lt;= Powerdown, so it holds only while the six system-mode numbers sit
    /// below every other value here. DrawerOpened gives state byte 1 and front LEDs on;
    /// DrawersClosed gives 0 and LEDs off.
    /// </summary>
    public static class CameraCommandsExtensions
    {
        //-----------------------------------------------------------------------------------
        public static bool IsSystemMode(this CameraCommands command) => command <= CameraCommands.Powerdown;

        //-----------------------------------------------------------------------------------
        public static bool IsPassthroughToPc(this CameraCommands command) =>
            command == CameraCommands.CameraHealth ||
            command == CameraCommands.BadDrawerScanFault ||
            command == CameraCommands.ReportErrorState;

        //-----------------------------------------------------------------------------------
        public static bool IsDrawerStateChange(this CameraCommands command) =>
            command == CameraCommands.DrawerOpened || command == CameraCommands.DrawersClosed;

        //-----------------------------------------------------------------------------------
        public static byte GetDrawerStateData(this CameraCommands command) => (byte)(command == CameraCommands.DrawerOpened ? 1 : 0);

        //-----------------------------------------------------------------------------------
        public static bool IsFrontLedsOn(this CameraCommands command) => command == CameraCommands.DrawerOpened;
    }
}
