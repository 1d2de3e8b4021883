using System;

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
    public interface IDropChuteScanner : IDisposable
    {
        void ActivatePlacementGuide();

        //  the callback gets the scanned barcode, or null when nothing was read within the time-out
        void ScanBarcode(Action<string> callback, int timeoutMilliseconds);
    }
}
