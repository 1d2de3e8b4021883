/*
 * Handles unsolicited messages from the hardware interface. Each registered message handler is
 * asked in registration order, and the first one that returns true ends processing. Messages that
 * no handler claims fall through to a switch. The switch forwards unlock results and box status
 * changes to ProcessResponse, decodes and logs error states and drawer reports, and logs anything
 * else as unexpected. Handlers are consulted only if they were added through CreateMessageHandler.
 */
using Common;
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Communication.Commands;


namespace GuiShared.Device.Hardware.Commands
{
    public abstract class AbstractHardwareCommandExecutor : AbstractCommandExecutor<HardwareCommands>, IHardwareCommandExecuter
    {
        /// <summary>
        /// Consulted in insertion order for every incoming message, and again for every decoded
        /// ReportErrorState code.
        /// </summary>
        protected List<IHardwareMessageHandler> mMessageHandlers = new List<IHardwareMessageHandler>();

        protected AbstractHardwareCommandExecutor(IHardwareInterface hwInterface, string deviceName, int commandRetryAttempts, int deviceId = 0, bool suppressQueuedLogs = false) : base(hwInterface, deviceName, commandRetryAttempts, deviceId, suppressQueuedLogs)
        {
        }

        /// <summary>
        /// Runs the factory once and registers the instance before returning it, so the instance
        /// takes part in all later message dispatch.
        /// </summary>
        protected T_MSG_HDLR CreateMessageHandler<T_MSG_HDLR>(Func<T_MSG_HDLR> creator) where T_MSG_HDLR : IHardwareMessageHandler
        {
            var instance = creator();
            mMessageHandlers.Add(instance);
            return instance;
        }
        protected override void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload)
        {
            // Any stops at the first handler that returns true, so later handlers and the switch
            // below never see a claimed message.
            if (mMessageHandlers.Any(h => h.HardwareMessageHandler(command, payload))) { return; }
            switch (command)
            {
                case HardwareCommands.UnlockDoorResult:
                    // UnlockDoorResult and BoxStatusChange both go to the base-class
                    // ProcessResponse with false as the second argument.
                    ProcessResponse(payload, false);
                    break;
                case HardwareCommands.BoxStatusChange:
                    ProcessResponse(payload, false);
                    break;
                case HardwareCommands.DoorStatusChanged:
                    Common.Log.Write("debug - front button press");
                    break;
                case HardwareCommands.ReportErrorState:
                    // The error code is the first byte, so an empty payload is logged and dropped.
                    if (payload.Length == 0)
                    {
                        Common.Log.Write(Log.Type.Error, $"{mDeviceName} - ReportErrorState payload insufficient length");
                        return;
                    }
                    var error = (ReportErrorStateErrors)(payload[0]);
                    // Handlers get a second chance at the decoded error code before the default
                    // logging below.
                    if (mMessageHandlers.Any(h => h.ReportErrorStateHandler(error))) { return; }
                    switch (error)
                    {
                        case ReportErrorStateErrors.BootUp:
                        case ReportErrorStateErrors.VoltageTooLow:
                        case ReportErrorStateErrors.BadDrawerScan:
                            Common.Log.Write($"Debug: received ReportErrorState value {error}");
                            break;
                        case ReportErrorStateErrors.SMBusCommError:
                            // SMBusCommError carries a sub-code in the second byte. Without that
                            // byte, only an error is logged.
                            if (payload.Length < 2)
                            {
                                Common.Log.Write(Log.Type.Error, "SMBusCommError ReportErrorState payload with no 2nd byte received");
                            }
                            else
                            {
                                Common.Log.Write(Log.Type.Warning, $"SMBusCommError reported for {(SMBusCommErrorCodes)(payload[1])}");
                            }
                            break;
                        default:
                            Common.Log.Write(Log.Type.Warning, $"{mDeviceName} - Unhandled ReportErrorState reported {PayloadConvertToString(payload)}");
                            break;
                    }
                    break;
                case HardwareCommands.DrawerSpeedReport:
                    // Layout: drawer byte, then two 16-bit values with the low byte first. For
                    // example, bytes 0x2C, 0x01 give 0x012C = 300. Payloads of any other length
                    // are ignored without logging.
                    if (payload.Length == 7)
                    {
                        int index = 0;
                        var drawer = payload[index++];
                        var peakOpen = (double)(payload[index++] | (payload[index++] << 8));
                        var peakClose = (double)(payload[index++] | (payload[index++] << 8));
                        Log.Write($"Peak drawer open speed {peakOpen} in/sec.  Peak drawer close speed {peakClose} in/sec.");
                    }
                    break;
                case HardwareCommands.BadDrawerScanReport:
                    // Read as a drawer byte, shown one-based so that 0 logs as drawer 1, followed
                    // by two 16-bit values with the low byte first.
                    int index2 = 0;
                    var drawerIndex = payload[index2++] + 1;
                    var masterTemp = (ushort)(payload[index2++] | (payload[index2++] << 8));
                    var cabooseTemp = (ushort)(payload[index2++] | (payload[index2++] << 8));
                    Common.Log.Write($"Bad drawer scan reported for drawer {drawerIndex}.  Master line {masterTemp}.  Caboose line {cabooseTemp}");
                    break;

                default:
                    // The range check is inclusive at both ends. Boot-range commands log as
                    // warnings and everything else logs as errors.
                    if (command >= HardwareCommands.BootAppPacket0 && command <= HardwareCommands.BootRequestVersion)
                    {
                        //boot command received in app, indication that something is wrong on the firmware side
                        Log.Write(Log.Type.Warning, $"{mDeviceName} received unexpected BOOT message {command} {PayloadConvertToString(payload)}");
                    }
                    else { Log.Write(Log.Type.Error, $"{mDeviceName} received unexpected message {command} {PayloadConvertToString(payload)}"); }
                    break;
            }

        }
    }
}
