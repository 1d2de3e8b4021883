using Common.EventAggregator.Events;

namespace ToolControlDevice.Events
{
    //  The RFID locker's door closed and its tags were read: the session can end (true when tools changed)
    public class RfidHardwareReadyForLogout : PubSubEvent<bool> { }
}
