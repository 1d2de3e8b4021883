/*
 * Where a user scan came from; the values are cast to event log data ids, so member order matters.
 */
namespace GuiShared
{
    public enum UserScanSources
    {
        Keyboard,
        KeyboardScanner,
        HandHeldScanner,
        Rfid,
        IBeam,
    }
}
