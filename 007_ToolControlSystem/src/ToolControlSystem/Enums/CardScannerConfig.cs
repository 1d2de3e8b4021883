namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How a device reads badges: its own badge reader, or a DCP card scanner
    /// </summary>
    public enum CardScannerConfig
    {
        None = 0,
        DCP = 1,
    }
}
