/*
 * Keeps at most one command waiting for a reply, with later commands in a FIFO queue, all under
 * mCommandLock. A command goes out through StartCommand and Send. It ends either when a subclass
 * passes a received payload to ProcessResponse or when mResponseTimer fires OnResponseTimeout.
 * Both paths go through EndPendingCommand, which starts the next queued command before Finish
 * calls the provider back outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    //  Sends one command at a time to a board; the response goes to the pending command, a command
    //  without response is sent again up to the retry attempts, then finishes with its timeout result;
    //  a command that expects no response finishes once sent.
    public abstract class AbstractCommandExecutor<TCmd> : IDisposable
    {
        protected readonly IHardwareInterface mHardwareInterface;
        protected readonly string mDeviceName;
        private readonly int mCommandRetryAttempts;
        private readonly bool mSuppressQueuedLogs;
        private readonly object mCommandLock = new object();
        private readonly Queue<IGenericCommandProvider<TCmd>> mCommandQueue = new Queue<IGenericCommandProvider<TCmd>>();
        private readonly OneShotTimer mResponseTimer;
        private IGenericCommandProvider<TCmd> mPendingCommand;
        /// <summary>
        /// Number of sends made for the pending command, counting the first one.
        /// </summary>
        private int mSendCount;

        public event Action ConnectionLostEvent;

        public int DeviceId { get; }

        protected AbstractCommandExecutor(IHardwareInterface hwInterface, string deviceName, int commandRetryAttempts, int deviceId = 0, bool suppressQueuedLogs = false)
        {
            mHardwareInterface = hwInterface;
            mDeviceName = deviceName;
            mCommandRetryAttempts = commandRetryAttempts;
            DeviceId = deviceId;
            mSuppressQueuedLogs = suppressQueuedLogs;
            // The 1000 ms is only the initial period; each Send restarts the timer with the
            // pending command's own timeout.
            mResponseTimer = new OneShotTimer(OnResponseTimeout, 1000);
            mHardwareInterface.MessageReceived += OnHardwareInterfaceMessageReceivedEvent;
            mHardwareInterface.ConnectionChangedEvent += OnConnectionChanged;
        }

        //------------------------------------------------------------------------------------------
        public void SendCommandToDevice(IGenericCommandProvider<TCmd> provider)
        {
            lock (mCommandLock)
            {
                // While a reply is awaited, new commands wait their turn; commands that expect no
                // reply are never pending, so they do not hold up the queue.
                if (mPendingCommand != null)
                {
                    if (!mSuppressQueuedLogs)
                    {
                        Log.Write($"{mDeviceName}: {provider.GetHardwareCommand()} queued behind {mPendingCommand.GetHardwareCommand()}");
                    }
                    mCommandQueue.Enqueue(provider);
                    return;
                }
                StartCommand(provider);
            }
        }

        //------------------------------------------------------------------------------------------
        protected abstract void OnHardwareInterfaceMessageReceivedEvent(HardwareCommands command, byte[] payload);

        //------------------------------------------------------------------------------------------
        //  Gives the response to the pending command; it finishes when the command takes the response as complete
        protected void ProcessResponse(byte[] payload, bool logIfNoPendingCommand)
        {
            IGenericCommandProvider<TCmd> finished;
            lock (mCommandLock)
            {
                if (mPendingCommand == null)
                {
                    if (logIfNoPendingCommand)
                    {
                        Log.Write(Log.Type.Warning, $"{mDeviceName}: response without a pending command {PayloadConvertToString(payload)}");
                    }
                    return;
                }
                // false means the provider wants more data: the command stays pending and its
                // timer keeps running.
                if (!mPendingCommand.ProcessResponse(payload))
                {
                    return;
                }
                finished = EndPendingCommand();
            }
            // Called outside the lock, so a slow or re-entrant Finished callback does not hold up
            // other threads that send or receive.
            Finish(finished);
        }

        //------------------------------------------------------------------------------------------
        protected virtual string PayloadConvertToString(byte[] payload)
        {
            return payload.ToHexString();
        }

        //------------------------------------------------------------------------------------------
        public virtual void Dispose()
        {
            // Unsubscribes from the interface, whose event handlers would otherwise keep this
            // executor reachable, and disposes the timer.
            mHardwareInterface.MessageReceived -= OnHardwareInterfaceMessageReceivedEvent;
            mHardwareInterface.ConnectionChangedEvent -= OnConnectionChanged;
            mResponseTimer.Dispose();
        }

        //------------------------------------------------------------------------------------------
        private void StartCommand(IGenericCommandProvider<TCmd> provider)
        {
            // Keeps any DeviceID already set on the provider; only a null one takes the device
            // name.
            provider.DeviceID = provider.DeviceID ?? mDeviceName;
            if (!provider.IsExpectingResponse)
            {
                mHardwareInterface.CommandSend((HardwareCommands)Convert.ToInt32(provider.GetHardwareCommand()), provider.GetCommandPayload());
                // Finished runs on the thread pool, so the callback is not made under mCommandLock
                // and may come after the next command has been sent.
                Task.Run(() => Finish(provider));
                if (mCommandQueue.Count > 0)
                {
                    // The recursion sends a run of no-reply commands back to back until a command
                    // that expects a reply becomes pending or the queue is empty.
                    StartCommand(mCommandQueue.Dequeue());
                }
                return;
            }
            mPendingCommand = provider;
            mSendCount = 0;
            Send();
        }

        //------------------------------------------------------------------------------------------
        private void Send()
        {
            mSendCount++;
            mResponseTimer.Start(mPendingCommand.TimeoutMillisecs);
            mHardwareInterface.CommandSend((HardwareCommands)Convert.ToInt32(mPendingCommand.GetHardwareCommand()), mPendingCommand.GetCommandPayload());
        }

        //------------------------------------------------------------------------------------------
        private void OnResponseTimeout()
        {
            IGenericCommandProvider<TCmd> finished;
            lock (mCommandLock)
            {
                // A reply may have ended the command just before the timer fired; in that case
                // there is nothing to do.
                if (mPendingCommand == null)
                {
                    return;
                }
                // Example with 2 retry attempts: the first timeout sees count 1 and resends, the
                // second sees count 2 and resends, and the third sees count 3 and ends the
                // command, after three sends in all; with 0 attempts there is only the first send.
                if (mSendCount <= mCommandRetryAttempts)
                {
                    Log.Write(Log.Type.Warning, $"{mDeviceName}: no response to {mPendingCommand.GetHardwareCommand()}, sending again");
                    Send();
                    return;
                }
                Log.Write(Log.Type.Error, $"{mDeviceName}: {mPendingCommand.GetHardwareCommand()} timed out after {mSendCount} attempts");
                // The provider gets the same Finished call it would get after a reply; nothing
                // from here marks that it timed out.
                finished = EndPendingCommand();
            }
            Finish(finished);
        }

        //------------------------------------------------------------------------------------------
        //  Called under the command lock: the next queued command goes out before the finished one calls back
        private IGenericCommandProvider<TCmd> EndPendingCommand()
        {
            mResponseTimer.Stop();
            var finished = mPendingCommand;
            mPendingCommand = null;
            if (mCommandQueue.Count > 0)
            {
                StartCommand(mCommandQueue.Dequeue());
            }
            return finished;
        }

        //------------------------------------------------------------------------------------------
        private void Finish(IGenericCommandProvider<TCmd> provider)
        {
            try
            {
                // A callback that throws is logged and its exception swallowed, so it cannot break
                // the timer thread, the receive path or the queue.
                provider.Finished();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectionChanged(ICommandExchanger sender, bool connected)
        {
            if (!connected)
            {
                // Only a lost connection is reported; reconnecting raises nothing.
                ConnectionLostEvent?.Invoke();
            }
        }
    }
}
