/*
 * Flags for pending device data: 1 | 2 = 3 means both kinds are waiting, and the upper-case names
 * reuse the same values.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum DeviceDataToServicePendingValues
    {
        NoData = 0,
        FileTransfer = 1,
        NonFileTransfer = 2,
        NONE = NoData,
        FILE_TRANSFER = FileTransfer,
        PENDING_UPDATES_OR_EVENT_LOGS = NonFileTransfer,
    }
}
