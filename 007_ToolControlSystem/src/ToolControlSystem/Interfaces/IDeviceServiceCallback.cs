using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    //  What the service calls on a connected device
    [ServiceContract]
    public interface IDeviceServiceCallback
    {
        //  A condition the service met with the device's data; IDLE when it has cleared
        [OperationContract(IsOneWay = true)]
        void ConditionChanged(string serialNumber, ConditionInfo condition);

        //  The service holds something new for the device: it connects and flushes now
        [OperationContract(IsOneWay = true)]
        void PulseRequest(string serialNumber);

        //  A change the service saved that this program's database holds too: the program applies it as its own update (GuiUpdaters)
        [OperationContract(IsOneWay = true)]
        void ToolQuantityMonitorUpdate(string serialNumber, WcfToolQuantityMonitor update);

        [OperationContract(IsOneWay = true)]
        void DeviceUpdate(string serialNumber, WcfDeviceUpdate update);

        [OperationContract(IsOneWay = true)]
        void DrawerSyncUpdate(string serialNumber, WcfDeviceDrawerSyncInfo update);

        [OperationContract(IsOneWay = true)]
        void EventLogsAdded(string serialNumber, List<WcfEventLog> eventLogs);

        [OperationContract(IsOneWay = true)]
        void LocationTreeUpdate(string serialNumber, WcfLocationClosure[] update);

        [OperationContract(IsOneWay = true)]
        void PocketUpdate(string serialNumber, WcfPocket update);

        [OperationContract(IsOneWay = true)]
        void LocationContactUpdate(string serialNumber, WcfIdRelation update);

        [OperationContract(IsOneWay = true)]
        void ToolUpdate(string serialNumber, WcfToolUpdate update);

        [OperationContract(IsOneWay = true)]
        void LocationUpdate(string serialNumber, WcfLocationUpdate update);
    }
}
