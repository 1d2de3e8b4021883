namespace ToolControlDevice.Hardware.CameraBoard
{
    //  The cameras' report that tool detection data of a drawer scan is available
    public class ToolDetectionSummaryData
    {
    }
}
