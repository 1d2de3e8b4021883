/*
 * Watches one command at a time with a one-shot timer. SendCommandWithRetry stores the send and
 * failure actions, arms the timer and sends. CommandWasSuccessful stops the timer and clears the
 * actions. OnTimeout either resends and rearms the timer, or, when no retries are left, clears the
 * actions and runs the failure action. A new SendCommandWithRetry replaces any command still
 * pending. The shared fields are changed only under mLock, while the actions themselves run
 * outside it.
 */
using System;
using Common;
using Common.Timers;

namespace ToolControlDevice.Hardware.Boot
{
    //  Sends a command again when no response comes within the timeout, up to the retry attempts; then reports the failure
    public class CommunicationRetryer : IDisposable
    {
        private readonly int mRetryAttempts;
        private readonly bool mLogRetries;
        private readonly string mIdentity;
        private readonly object mLock = new object();
        private readonly OneShotTimer mTimer;
        private Action mSendAction;
        private Action mFailedAction;
        private string mCommandName;
        private int mRetriesLeft;

        public CommunicationRetryer(int retryAttempts, bool logRetries, string identity)
        {
            mRetryAttempts = retryAttempts;
            mLogRetries = logRetries;
            mIdentity = identity;
            // The 1000 ms given here is only the timer's initial interval; each
            // SendCommandWithRetry starts the timer with its own timeout.
            mTimer = new OneShotTimer(OnTimeout, 1000);
        }

        //------------------------------------------------------------------------------------------
        public void SendCommandWithRetry(Action sendAction, Action failedAction, int timeoutMillisecs, string commandName)
        {
            lock (mLock)
            {
                mSendAction = sendAction;
                mFailedAction = failedAction;
                mCommandName = commandName;
                // The retry count resets for each command. With retryAttempts 2, the command can
                // be sent up to three times (the first send and two resends) before failedAction
                // runs.
                mRetriesLeft = mRetryAttempts;
                mTimer.Start(timeoutMillisecs);
            }
            // The send happens after the timer is armed and outside the lock, so a response that
            // arrives at once can take the lock in CommandWasSuccessful and stop the timer.
            sendAction();
        }

        //------------------------------------------------------------------------------------------
        public void CommandWasSuccessful()
        {
            lock (mLock)
            {
                mTimer.Stop();
                mSendAction = null;
                mFailedAction = null;
            }
        }

        //------------------------------------------------------------------------------------------
        private void OnTimeout()
        {
            Action resend = null;
            Action failed = null;
            lock (mLock)
            {
                // A null send action means the command already succeeded or failed, so a late
                // timer tick does nothing.
                if (mSendAction == null)
                {
                    return;
                }
                if (mRetriesLeft > 0)
                {
                    mRetriesLeft--;
                    resend = mSendAction;
                    mTimer.Start();
                }
                else
                {
                    failed = mFailedAction;
                    mSendAction = null;
                    mFailedAction = null;
                }
            }
            // The actions are copied under the lock and run after it is released, so
            // CommandWasSuccessful on another thread is not held up while a resend or failure
            // action runs.
            if (resend != null)
            {
                if (mLogRetries)
                {
                    Log.Write(Log.Type.Warning, $"{mIdentity}: no response to {mCommandName}, sending again");
                }
                resend();
            }
            else
            {
                // mRetryAttempts + 1 counts the first send as well as the resends.
                Log.Write(Log.Type.Error, $"{mIdentity}: {mCommandName} failed after {mRetryAttempts + 1} attempts");
                failed?.Invoke();
            }
        }

        //------------------------------------------------------------------------------------------
        public void Dispose()
        {
            mTimer.Dispose();
        }
    }
}
