using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum DeviceDataToServicePendingValues
    {
        NoData = 0,
        FileTransfer = 1,
        NonFileTransfer = 2
    }
}
