using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events
{
    //  Event logs of a device's own systems
    public static class SystemLogBuilder
    {
        //  The RFID reader was started again (the result in the data)
        public static WcfEventLog RfidReaderReset(EventLogInfo info, string result)
        {
            return Device.DiagnosticsLogBuilder.DeviceEvent(info, LogActions.RfidReaderReset, result);
        }
    }
}
