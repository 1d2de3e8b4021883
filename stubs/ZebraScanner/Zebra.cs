// Stand-in for the Zebra scanner SDK (CoreScanner) behind the handheld and drop-chute barcode scanners: no scanner can be
// attached here, so none of the type asked for is found and no barcode arrives from it.
using System;
using Common;

namespace ToolControlGUI.HardwareInterfaces.Zebra
{
    public class Zebra : IDisposable
    {
        public Zebra(int scannerType, Action<string> barcodeDataCallback)
        {
            Log.Write(Log.Type.Warning, $"No Zebra scanner of type {scannerType} found");
        }

        public void Dispose()
        {
        }
    }
}
