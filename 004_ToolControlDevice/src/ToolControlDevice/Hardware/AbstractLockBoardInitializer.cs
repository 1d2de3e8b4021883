/*
 * Starts a board over a command connection. Start creates the connection, subscribes to its
 * connection changes, starts a one-shot timer and begins connecting. Whichever comes first, a
 * connect or the timeout, wins through StopWaiting, which disposes the timer and unsubscribes; the
 * other one then does nothing. A connect hands over to the subclass's OnConnected, and a timeout
 * reports ControlBoardNotConnected through Finish.
 */
using System;
using Common;
using Common.Timers;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware
{
    //  Starts a board over its command link: connects, waits for the connection at most
    //  CONNECT_TIMEOUT_MILLISECONDS, then hands on to the board's first command
    public abstract class AbstractLockBoardInitializer : IHardwareInitializer
    {
        /// <summary>
        /// Ten seconds.
        /// </summary>
        private const int CONNECT_TIMEOUT_MILLISECONDS = 10000;

        private readonly object mLock = new object();
        private OneShotTimer mConnectTimer;
        private ICommandExchanger mConnection;
        private Action<ConditionInfo> mCallback;

        public event Action<string> StatusUpdated;

        protected abstract string BoardName { get; }
        protected abstract ConditionLocations Location { get; }

        protected abstract ICommandExchanger CreateConnection();

        //  The board is connected: send its first command and Finish with the result
        protected abstract void OnConnected();

        //------------------------------------------------------------------------------------------
        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mConnection = CreateConnection();
            StatusUpdated?.Invoke(BoardName);
            // The subscription and the timer exist before StartConnecting, so a connection
            // reported during that call still finds the timer and is handled.
            mConnection.ConnectionChangedEvent += OnConnectionChanged;
            mConnectTimer = new OneShotTimer(OnConnectTimeout, CONNECT_TIMEOUT_MILLISECONDS);
            mConnectTimer.Start();
            mConnection.StartConnecting();
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectionChanged(ICommandExchanger connection, bool isConnected)
        {
            // A disconnect is ignored, and the wait goes on until a connect or the timeout.
            if (isConnected && StopWaiting())
            {
                OnConnected();
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnConnectTimeout()
        {
            if (StopWaiting())
            {
                Log.Write(Log.Type.Error, $"{BoardName}: no connection");
                Finish(ConditionCodes.ControlBoardNotConnected);
            }
        }

        //------------------------------------------------------------------------------------------
        private bool StopWaiting()
        {
            lock (mLock)
            {
                // A null timer means the other path has already stopped the wait.
                if (mConnectTimer == null)
                {
                    return false;
                }
                mConnectTimer.Dispose();
                mConnectTimer = null;
                mConnection.ConnectionChangedEvent -= OnConnectionChanged;
                return true;
            }
        }

        //------------------------------------------------------------------------------------------
        protected virtual void Finish(ConditionCodes result)
        {
            // Each result carries the subclass's Location.
            mCallback?.Invoke(new ConditionInfo(result, Location));
        }
    }
}
