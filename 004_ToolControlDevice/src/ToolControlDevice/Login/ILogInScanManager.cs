using System;

namespace ToolControlDevice.Login
{
    //  The badge and barcode listeners whose scans reach the log in; disposing it stops them
    public interface ILogInScanManager : IDisposable
    {
    }
}
