using System.Collections.Generic;

namespace ToolControlDevice.Hardware.CameraBoard
{
    //  A camera's calibration of the toolbox drawers: how many drawers it sees and each drawer's data
    public class CameraCalibrationData
    {
        public int NumToolboxDrawers { get; set; }
        public List<DrawerCalData> DrawerCalData { get; set; } = new List<DrawerCalData>();
    }

    public class DrawerCalData
    {
        public int DrawerPosition { get; set; }
        public int FidSpacingInPixels { get; set; }
    }
}
