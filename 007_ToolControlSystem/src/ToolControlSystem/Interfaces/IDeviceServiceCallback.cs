using System.ServiceModel;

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
    }
}
