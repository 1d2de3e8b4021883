using System.ServiceModel;

namespace ToolControlSystem.Interfaces
{
    //  The service's contract for the devices and the admin client; the service is a separate server
    [ServiceContract]
    public interface IDeviceService
    {
    }
}
