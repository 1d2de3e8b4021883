using GuiShared.Diagnostics;

namespace GuiShared.ServiceInterface
{
    //  Checks the device's clock against the service's time server and finishes the monitor with the result
    public interface IServiceTimeSyncer
    {
        /// <summary>
        /// serviceName names the service whose time server the device's clock is compared against.
        /// </summary>
        bool UpdateTimeSyncStatus(string serviceName, DiagnosticTestMonitor monitor);
    }
}
