/*
 * Connects the PC link to command handlers and sends their replies back. Init gets an exchanger
 * from a factory, subscribes to its events, then starts connecting, and on a disconnect it starts
 * connecting again. Each received message is handled on a thread-pool task: the handler factory
 * picks a handler, ProcessData parses the payload, the command is logged, and Respond sends
 * replies through CommandSend. A failure while parsing sends a BadData response and a failure
 * while responding sends Unhandled. Sends made while no exchanger is connected are dropped without
 * logging, and Dispose detaches and releases the exchanger so ReInit can build a fresh one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;

namespace ToolControlHardware.LockBoardPi.PC_Communication
{
    public class PC_CommunicationManager : IDisposable
    {
        //-----------------------------------------------------------------------------------------------------------------
        private const string LOG_PREFIX = "PC";

        /// <summary>
        /// Called once for each received message on the worker task; a null result makes
        /// ProcessData throw inside the first try, which ends in a BadData response.
        /// </summary>
        private readonly Func<HardwareCommands, ICommandHandler> mGetCommandHandler;
        /// <summary>
        /// Called on every Init, so each ReInit works with a newly created exchanger.
        /// </summary>
        private readonly Func<ICommandExchanger> mGetHardwareInterface;

        /// <summary>
        /// Null before Init and after Dispose; CommandSend checks it, so replies produced in that
        /// state are discarded.
        /// </summary>
        private ICommandExchanger mHardwareInterface;

        //-----------------------------------------------------------------------------------------------------------------
        public event Action<bool> ConnectionChangedEvent;

        //-------------------------------------------------------------------------------
        public PC_CommunicationManager(
            Func<HardwareCommands, ICommandHandler> getCommandHandler,
            Func<ICommandExchanger> getHardwareInterface)
        {
            mGetCommandHandler = getCommandHandler;
            mGetHardwareInterface = getHardwareInterface;
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void Init()
        {
            DisplayLogHelper.Add(LOG_PREFIX, $"Listening", "-");


            // The event handlers are attached before StartConnecting, so events raised once
            // connecting begins reach this manager.
            mHardwareInterface = mGetHardwareInterface();
            mHardwareInterface.ConnectionChangedEvent += OnConnectionChangedEvent;
            mHardwareInterface.MessageReceived += OnMessageReceived;

            mHardwareInterface.StartConnecting();
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void Dispose()
        {
            DisplayLogHelper.Add(LOG_PREFIX, $"Disposing", "-");
            // With no exchanger, as before Init or on a second call, Dispose only writes the log
            // line.
            if (mHardwareInterface != null)
            {
                // Handlers are detached before the exchanger is disposed, so events it raises
                // while shutting down no longer reach this manager.
                mHardwareInterface.ConnectionChangedEvent -= OnConnectionChangedEvent;
                mHardwareInterface.MessageReceived -= OnMessageReceived;
                mHardwareInterface.Dispose();
                mHardwareInterface = null;
            }
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void ReInit()
        {
            // Dispose runs before Init so the old exchanger is detached and released before the
            // factory creates the next one.
            Dispose();
            Init();
        }

        //-----------------------------------------------------------------------------------------------------------------
        private void OnConnectionChangedEvent(ICommandExchanger exchanger, bool isConnected)
        {
            DisplayLogHelper.Add(LOG_PREFIX, $"{(isConnected ? "Connected" : "Disconnected")}", "-");

            // Subscribers hear about the change first; after a disconnect the same exchanger that
            // raised the event is told to start connecting again.
            ConnectionChangedEvent?.Invoke(isConnected);
            if (!isConnected)
            {
                exchanger.StartConnecting();
            }
        }

        //-----------------------------------------------------------------------------------------------------------------
        //! Called when a message is received from the PC Application
        private void OnMessageReceived(HardwareCommands command, byte[] data)
        {
            // Work moves to the thread pool so the receive path is not blocked, which means
            // handlers for messages arriving close together can run concurrently.
            Task.Run(() =>
            {
                // The lookup sits outside both try blocks, so an exception thrown by the factory
                // ends the task without sending any response.
                var handler = mGetCommandHandler(command);
                try
                {
                    handler.ProcessData(data);
                    // Logging happens after ProcessData so LogData can show parsed values, such as
                    // the mode read by SetSystemModeHandler.
                    DisplayLogHelper.Add(LOG_PREFIX, command, handler.LogData(), data, false);
                }
                catch (Exception ex)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, ex.Message, "-");
                    // The return skips Respond, so a handler whose ProcessData failed never
                    // replies with half-parsed state.
                    ResponseSend(HardwareResponseCodes.BadData);
                    return;
                }
                try
                {
                    // The handler receives the three-argument CommandSend, so every reply it sends
                    // goes through the connection check and the logging filter.
                    handler.Respond(CommandSend);
                }
                catch (Exception ex)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, ex.Message, "-");
                    // A failure while responding is reported as Unhandled, which separates it from
                    // the BadData code used for parsing failures.
                    ResponseSend(HardwareResponseCodes.Unhandled);
                }
            });
        }

        //-----------------------------------------------------------------------------------------------------------------
        private void ResponseSend(HardwareResponseCodes code, byte[] data = null)
        {
            // With data null the ResponseCmd payload is just the board id and code bytes.
            new ResponseHandler(code, data).Respond(CommandSend);
        }

        //-----------------------------------------------------------------------------------------------------------------
        private void CommandSend(HardwareCommands command, byte[] data, string logData)
        {
            // When there is no exchanger or it is not connected, the command is dropped silently
            // and is not logged.
            if (mHardwareInterface?.Connected ?? false)
            {
                mHardwareInterface.CommandSend(command, data);
                if (command != HardwareCommands.BatteryControlStatusResponse) // This is sent on every health poll so filter this command out, otherwise it will just spam the debug window
                {
                    DisplayLogHelper.Add(LOG_PREFIX, command, logData, data, logSendInDisplay: true);
                }
            }
        }

        //-----------------------------------------------------------------------------------------------------------------
        public void CommandSend(HardwareCommands command, byte[] data) => CommandSend(command, data, string.Empty);
    }
}
