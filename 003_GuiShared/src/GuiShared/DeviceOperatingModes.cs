/*
 * Device operating modes; all but Normal and Idle suspend automatic logout.
 */
namespace GuiShared
{
    public enum DeviceOperatingModes
    {
        Normal,
        Idle,
        Test,
        Diagnostic,
        DeviceUnderDiagnosticControl,
        ServiceConnectionDiagnostics,
    }
}
