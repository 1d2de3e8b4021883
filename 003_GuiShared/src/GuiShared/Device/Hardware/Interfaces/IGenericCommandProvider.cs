/*
 * Describes one command for a device: its command value and payload, a timeout, and a callback for
 * results. IsExpectingResponse is true unless an implementer overrides it.
 */
using System;

namespace GuiShared.Device.Hardware.Interfaces
{
    public interface IGenericCommandProvider<TCmd>
    {
        Action<CommandResults> ResultsCallback { get; set; }
        string DeviceID { get; set; }
        int TimeoutMillisecs { get; set; }
        bool IsExpectingResponse => true;

        TCmd GetHardwareCommand();
        byte[] GetCommandPayload();

        //  true when the response completes the command
        bool ProcessResponse(byte[] responsePayload);
        void Finished();
    }
}
