/*
 * Base executor for hardware devices that routes incoming unsolicited messages. Each message is
 * first offered to the registered message handlers. If none claims it, known commands are decoded
 * and logged, AckResponse is passed to the base response processing, and anything else is logged
 * as unexpected. Subclasses register handlers through CreateMessageHandler, and registration order
 * sets priority. The explicit interface members simply forward to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public abstract class AbstractHardwareCommandExecutor : AbstractCommandExecutor<HardwareCommands>, IHardwareCommandExecuter
    {
        protected AbstractHardwareCommandExecutor(IHardwareInterface hwInterface, string deviceName, int commandRetryAttempts, int deviceId = 0, bool suppressQueuedLogs = false) : base(hwInterface, deviceName, commandRetryAttempts, deviceId, suppressQueuedLogs)
        {
        }
        
        //use this to add message handlers to the executor
        protected List<IHardwareMessageHandler> mMessageHandlers = new();
       
        /// <summary>
        /// Runs the factory, keeps the instance in the handler list and returns it, so the subclass
        /// can hold a typed reference to the handler it registered.
        /// </summary>
        protected T_MSG_HDLR CreateMessageHandler<T_MSG_HDLR>(Func<T_MSG_HDLR> creator)
            where T_MSG_HDLR : IHardwareMessageHandler
        {
            var inst = creator.Invoke();
            mMessageHandlers.Add(inst);
            return inst;
        }
        
        /// <summary>
        /// Any stops at the first handler that returns true, so later handlers never see a message
        /// an earlier one claimed.
        /// </summary>
        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            //if message is handled exit right away
            if (mMessageHandlers.Any(h => h.HardwareMessageHandler(command, payload)))
                return;
            
            switch (command)
            {
                case HardwareCommands.OpenDoorUnsolicitedMessage:
                    // The message is decoded only when it is exactly 7 bytes long; any other
                    // length is passed over without a log entry.
                    if (payload.Length == 7)
                    {
                        var offset = 0;
                        var lockNum = payload[offset++];
                        var timeMaxOpenDuration = payload[offset++];

                        // The shift binds tighter than the bitwise OR, so the low byte comes
                        // first. Bytes 0x10 then 0x01 give 0x0110, which is 272. Each offset++
                        // moves on one byte in order.
                        var peakOpenSpeed = payload[offset++] | payload[offset++] << 8;
                        var openSpeedTimestamp = payload[offset++];

                        var peakCloseSpeed = payload[offset++] | payload[offset++] << 8;
                        Log.Write($"Peak drawer open speed {peakOpenSpeed} in/sec.  Peak drawer close speed {peakCloseSpeed} in/sec.");
                    }

                    break;
                case HardwareCommands.BadDrawerScan:
                    {
                        int offset = 0;
                        // Layout is a zero-based drawer address (logged one-based), then master
                        // and caboose as little-endian 16-bit values in bytes 1–2 and 3–4.
                        var drawerAddr = payload[offset++] + 1;
                        var master = payload[offset++] | payload[offset++] << 8;
                        var caboose = payload[offset++] | payload[offset++] << 8;
                        Log.Write($"Bad drawer scan reported for drawer {drawerAddr}.  Master line {master}.  Caboose line {caboose}");
                    }
                    break;
                case HardwareCommands.FrontButtonPressed:
                    Log.Write("debug - front button press");
                    break;
                // At this point the device is treated as running normally, so any boot-stage
                // message is logged as an error with its raw payload.
                case HardwareCommands.BootUnsolicitedMessage1:
                case HardwareCommands.BootVersionResponse:
                case HardwareCommands.BootUnsolicitedMessage2:
                    {
                        Log.Write(Log.Type.ERROR, $"{mDeviceName} received unexpected BOOT message {command} {PayloadConvertToString(payload)}");
                    }
                    break;
                case HardwareCommands.ReportErrorState:
                    // An empty payload has no error code to read, so it is logged as a warning and
                    // dropped.
                    if (payload.Length == 0)
                    {
                        Log.Write(Log.Type.WARN, $"{mDeviceName} - ReportErrorState payload insufficient length");
                        return;
                    }
                    {
                        var error = (ReportErrorStateErrors)payload[0];
                        //if message was handled then exit, because it was either handled successfully or determined acceptable
                        if (mMessageHandlers.Any(h => h.ReportErrorStateHandler(error)))
                            return;

                        switch (error)
                        {
                            case ReportErrorStateErrors.SMBusCommError:
                                // The second byte carries the SMBus error code; without it only a
                                // warning is written.
                                if (payload.Length < 2)
                                {
                                    Log.Write(Log.Type.WARN, "SMBusCommError ReportErrorState payload with no 2nd byte received");
                                    break;
                                }

                                Log.Write(Log.Type.ERROR, $"SMBusCommError reported for {(SMBusCommErrorCodes)payload[1]}");
                                break;
                            case ReportErrorStateErrors.BootPollingLimitExceeded:
                            case ReportErrorStateErrors.BadState:
                            case ReportErrorStateErrors.DebugNeeded:
                                Log.Write($"Debug: received ReportErrorState value {error}");
                                break;
                            default:
                                {
                                    Log.Write(Log.Type.ERROR, $"{mDeviceName} - Unhandled ReportErrorState reported {PayloadConvertToString(payload)}");
                                }
                                break;
                        }
                    }
                    break;
                case HardwareCommands.AckResponse:
                    // An acknowledgement arriving here is handed to the base executor's response
                    // processing, the same path that completes pending commands.
                    base.ProcessResponse(payload, false);
                    break;
                default:
                    {
                        //message was not handled here or by any other handler
                        Log.Write(Log.Type.WARN, $"{mDeviceName} received unexpected message {command} {PayloadConvertToString(payload)}");
                    }
                    break;
            }
        }

        #region IHardwareCommandExecutor implementation
        
        /// <summary>
        /// These explicit implementations forward to the base members, so callers using the
        /// interface reach the same state and events as the base class.
        /// </summary>
        void IHardwareCommandExecuter.SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider) => base.SendCommandToDevice(provider);

        int IHardwareCommandExecuter.DeviceId => base.DeviceId;

        /// <summary>
        /// Subscribing through the interface attaches the handler to the base event itself, so it
        /// fires whenever the base raises ConnectionLostEvent.
        /// </summary>
        event Action IHardwareCommandExecuter.ConnectionLostEvent
        {
            add => base.ConnectionLostEvent += value;
            remove => base.ConnectionLostEvent -= value;
        }
        
        #endregion
    }
}
