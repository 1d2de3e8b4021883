//  Stand-in for the camera tool-detection engine's log-out result (not in this repository): the drawer
//  images its cameras take when the toolbox locks, and their saving to the archive; without the engine the
//  toolbox's log out gives none, so none are saved.
using System;
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ToolboxLogoutData
    {
        public List<byte[]> ImageSet { get; set; }
    }

    public static class ArchiveImageSaver
    {
        public static int SaveImageSet(List<byte[]> imageSet, IDeviceInfo info, DateTime timeStamp, CameraCalibrationData camData)
        {
            return 0;
        }
    }
}
