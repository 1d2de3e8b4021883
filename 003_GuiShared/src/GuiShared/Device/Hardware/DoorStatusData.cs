/*
 * Decodes a two-byte door status payload: a zero byte means closed or locked and any other value
 * means open or unlocked; a shorter payload throws.
 */
namespace GuiShared.Device.Hardware
{
    //  DoorStatus payload: door state (0 closed, 1 open), lock state (0 locked, 1 unlocked)
    public class DoorStatusData
    {
        public bool IsClosed { get; }
        public bool IsLocked { get; }

        public DoorStatusData(byte[] payload)
        {
            IsClosed = payload[0] == 0;
            IsLocked = payload[1] == 0;
        }

        public string LogInfo()
        {
            return $"Door status: {(IsClosed ? "closed" : "open")}, {(IsLocked ? "locked" : "unlocked")}";
        }
    }
}
