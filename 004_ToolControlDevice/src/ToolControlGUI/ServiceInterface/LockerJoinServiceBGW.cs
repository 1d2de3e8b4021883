/*
 * Join-service background worker for a locker hub, adding no behaviour of its own. It passes the
 * device, serial number, join information and restart flag to the kit-based base handler.
 */
using GuiShared;
using GuiShared.ServiceInterface;

namespace ToolControlDevice.ServiceInterface
{
    public class LockerHubJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public LockerHubJoinServiceBGW(IDeviceInfo info, 
                                       string deviceSerialNumber, 
                                       JoinServiceInfo joinInfo, 
                                       bool restartRequired) 
                                        : base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }
    }
}
