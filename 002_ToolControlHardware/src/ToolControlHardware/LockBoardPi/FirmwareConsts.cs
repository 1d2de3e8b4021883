/*
 * Version and checksum constants for the lock board software.
 */
namespace ToolControlHardware.LockBoardPi
{
    public static class FirmwareConsts
    {
        public const int LockBoardPiVersion = 0x0100;
        public const int LockBoardPiCheckSum = 0xA5A5;
    }
}
