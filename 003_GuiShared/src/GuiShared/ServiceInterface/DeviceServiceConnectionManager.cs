/*
 * Keeps a device connected to its central WCF service and pushes locally queued data up to it. A
 * dedicated background thread loops: when disconnected it opens a duplex channel, compares the
 * software version the service reports, authenticates with a stored or newly requested token and
 * then runs license and device-key downloads. When connected it drains pending database updates,
 * event-log batches and file-transfer requests, in that order, then sleeps on a monitor until
 * KickBackgroundProcess pulses it from event-aggregator handlers, timers or diagnostics requests.
 * Channel failures drop the connection and arm a 30-second reconnect timer, while other failures
 * start a randomized back-off for the failing category and are tracked per location to drive the
 * device's service-connection-error status. Dispose sets a cancel flag and pulses the thread so it
 * closes the channel and exits.
 */
using Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared.Diagnostics;
using GuiShared.FileManagement;
using GuiShared.GuiUpdaters;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Transactions;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// One instance serves one device serial number; if the constructor finds the connection
    /// parameters unusable, the instance stays idle for its whole life.
    /// </summary>
    public class DeviceServiceConnectionManager
    {
        /// <summary>
        /// The current duplex channel. ConnectToService replaces it on every connection attempt,
        /// and GetServiceInterface creates it lazily when none exists. Before a channel is
        /// replaced, its Closed and Faulted handlers are removed, so an older reference held
        /// elsewhere no longer affects the connection state.
        /// </summary>
        public IDeviceService DeviceService { get; private set; }
        private bool mIsConnected;
        /// <summary>
        /// Each read builds a new streaming channel from the factory that ConnectToService makes
        /// after a successful Connect call. Before any such call the factory is null, so this
        /// property can only be read after a connection has been made.
        /// </summary>
        public IFileStreamService StreamService
        {
            get
            {
                return mStreamChannelFactory.CreateChannel();
            }
        }

        /// <summary>
        /// The single connection flag read throughout the class; all side effects of a change live
        /// in the private setter.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return mIsConnected;
            }
            // The setter runs on the background thread, on WCF channel event threads and on
            // aggregator threads, so it must cope with being called from any of them.
            private set
            {
                mIsConnected = value;
                // Timer and event work happens only for instances created with immediateConnect.
                // The constructor assigns IsConnected=false before mAutoConnectionMode is set, so
                // that first assignment only updates the device status.
                if (mAutoConnectionMode)
                {
                    // Either transition cancels both back-off periods and clears their flags, so
                    // pending file transfers and updates are tried at once on the next pass
                    // instead of waiting out a timer started under an earlier connection.
                    mFileTransferWaitTimer?.Stop();
                    mFileTransferConditionWaitActive = false;

                    mPendingUpdateEventLogWaitTimer?.Stop();
                    mPendingUpdateEventLogConditionWaitActive = false;

                    if (value)
                    {
                        mRetryTimer?.Stop();
                    }
                    else
                    {
                        // A stream token belongs to one connection, so it is cleared when that
                        // connection ends. The retry timer then schedules the next connection
                        // attempt RETRY_CONNECT_INTERVAL_MILLISECONDS later.
                        mInfo.StreamToken = null;
                        mRetryTimer?.Start();
                    }

                    mInfo.EventManager.GetEvent<Events.ServiceConnectionStatusUpdatedEvent>().Publish(value);
                }
                try
                {
                    // This runs in every mode. The DISCONNECTED_FROM_SERVICE status is raised when
                    // value is false and cleared when it is true. Failures are only logged, so a
                    // status problem never keeps the connection flag or its side effects from
                    // taking effect.
                    DeviceStatusHelper.UpdateDeviceStatusState(!value, ToolStatuses.DISCONNECTED_FROM_SERVICE, mInfo, mInfo.Device.ToolId.Value);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Monitor used only for the background thread's Wait and the Pulse in
        /// KickBackgroundProcess.
        /// </summary>
        private readonly object mLockObject = new object();
        /// <summary>
        /// Holds the latest non-idle condition per failing location. An entry exists only while
        /// that location is in error, and the entry count decides whether the
        /// SERVICE_CONNECTION_ERROR status is set.
        /// </summary>
        private readonly Dictionary<ConditionLocations, ConditionInfo> mCommunicationErrors = new Dictionary<ConditionLocations, ConditionInfo>();
        private readonly object mCommErrorLockObject = new object();
        /// <summary>
        /// True while the randomized back-off for pending updates and event logs runs. It is
        /// volatile because timer callbacks, the IsConnected setter and the background thread all
        /// read and write it.
        /// </summary>
        private volatile bool mPendingUpdateEventLogConditionWaitActive;
        /// <summary>
        /// Same role as the flag above, but for file transfers; OnFileRequestUpdate also clears it
        /// when a new request arrives.
        /// </summary>
        private volatile bool mFileTransferConditionWaitActive;
        /// <summary>
        /// While true, FlushTopPriorityPendingUpdate idles in one-second steps instead of sending
        /// updates; it is set by the pause request event.
        /// </summary>
        private volatile bool mPendingUpdatePauseRequested;
        private readonly DuplexChannelFactory<IDeviceService> mChannelFactory;
        private ChannelFactory<IFileStreamService> mStreamChannelFactory;
        private IDeviceServiceCallback mCallbackHandler;
        /// <summary>
        /// Set by each successful connect and cleared only when both the license and device-key
        /// downloads succeed.
        /// </summary>
        private bool mPostConnectionDownloadPending;
        private readonly IDeviceInfoBase mInfo;
        private readonly string mSerialNumber;
        private readonly ServiceConnectionParameters mServiceConnectionParams;
        /// <summary>
        /// Copy of immediateConnect. When false, no background thread exists, so kicks and timers
        /// reach no waiter, and IsConnected changes only update the device status.
        /// </summary>
        private readonly bool mAutoConnectionMode;
        /// <summary>
        /// Makes the first failed connection attempt push IsConnected=false through the setter
        /// once, which publishes the disconnected state to listeners.
        /// </summary>
        private bool mInitialConnectionAttemptMade;
        /// <summary>
        /// Version most recently downloaded by HandleSoftwareMismatch. It prevents downloading the
        /// same version twice and is cleared, with a null publish, once the service reports our
        /// version again.
        /// </summary>
        private string mSoftwareUpdatePending;
        private OneShotTimer mRetryTimer;
        private OneShotTimer mFileTransferWaitTimer;
        private OneShotTimer mPendingUpdateEventLogWaitTimer;
        /// <summary>
        /// Reconnect delay. It is also the default period of the two back-off timers, but those are
        /// always started with an explicit randomized period instead.
        /// </summary>
        private const int RETRY_CONNECT_INTERVAL_MILLISECONDS = 30 * 1000; //30 seconds
        /// <summary>
        /// Sent on every Connect and TokenConnect call and compared with the version the service
        /// returns; a difference triggers the software update path.
        /// </summary>
        public const string CURRENT_SOFTWARE_VERSION = "9.15.2.0729";
        /// <summary>
        /// Ids below this value are treated as device-local and not yet known to the service. Such
        /// ids require tool remapping, are cleared from event-log ROI ids, and mark parents, kit
        /// children or logging tools as un-synced. Default-tool updates are the exception and are
        /// accepted only below it.
        /// </summary>
        private const int LOCAL_ID_RANGE_START = 100000;
        /// <summary>
        /// Result of the previous connection attempt; it is passed back into TryServiceOp with each
        /// new attempt and reset to IDLE on log rollover.
        /// </summary>
        private ConditionCodes mLastConnectionAttemptResultCode;
        private readonly IDeviceServiceConnector mServiceConnector;
        private readonly IServiceTimeSyncer mServiceTimeSyncer;
        /// <summary>
        /// Stops the background loop, the flush loops and reconnect timers. It is set by Dispose,
        /// by a DEVICE_DEACTIVATED answer and after a software update download.
        /// </summary>
        private volatile bool mCancel;
        private DiagnosticTestMonitor mCurrentDiagnosticsMonitor;
        /// <summary>
        /// Null until the first UpdateCommunicationError call, so that call always writes the
        /// status, whichever way it goes.
        /// </summary>
        private bool? mCommunicationErrorIsActive;
        /// <summary>
        /// Non-null while a diagnostics view is listening. It switches on the extra TimeSync, TCP
        /// and ping tests in ConnectToService and receives every monitor that StartDiagnostics
        /// creates.
        /// </summary>
        private Action<DiagnosticTestMonitor> mDiagnosticsCallback;
        public WcfServiceInfo ServiceInfo { get; private set; }

        /// <summary>
        /// Event subscriptions are made before the thread starts so no request is missed. Every
        /// handler runs on a background thread and only changes a flag or pulses the worker,
        /// leaving all service work to the one background thread.
        /// </summary>
        public DeviceServiceConnectionManager(string serialNumber, ServiceConnectionParameters serviceConnectionParams, IDeviceInfoBase info, IDeviceServiceConnector serviceConnector, IServiceTimeSyncer timeSyncer, bool immediateConnect = true)
        {
            mInfo = info;
            mSerialNumber = serialNumber;
            mServiceConnector = serviceConnector;
            mServiceTimeSyncer = timeSyncer;
            // Runs the setter while mAutoConnectionMode still has its default of false, so only
            // the disconnected device status is raised here.
            IsConnected = false;

            // On a blank serial number or invalid parameters, the method returns before any
            // factory, timer, subscription or thread is created. GetServiceInterface then logs an
            // error and returns null, and Dispose only finds null timers.
            if (string.IsNullOrWhiteSpace(serialNumber) || !serviceConnectionParams.IsValid())
            {
                Log.Write("Parameters do not support service connection, going idle");
                return ;
            }

            mServiceConnectionParams = serviceConnectionParams;
            // Communication errors reported through the callback handler go into the same
            // per-location map as this class's own errors, so both drive one status.
            mCallbackHandler = new ServiceCallbacks(mInfo, serialNumber, (cLoc, cInfo) => { UpdateCommunicationError(cLoc, cInfo); });
            mInfo.EventManager.GetEvent<Events.ServiceConnectionPulseEvent>().Subscribe(OnServicePulseRequest, ThreadOption.BackgroundThread);
            mInfo.EventManager.GetEvent<Events.EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.BackgroundThread);
            mInfo.EventManager.GetEvent<Events.FileTransferRequestUpdateEvent>().Subscribe(OnFileRequestUpdate, ThreadOption.BackgroundThread);
            mInfo.EventManager.GetEvent<Events.ServiceDiagnosticsRequestEvent>().Subscribe(OnServiceDiagnosticsRequested, ThreadOption.BackgroundThread);
            mInfo.EventManager.GetEvent<Events.ServicePendingUpdatePauseRequestEvent>().Subscribe(OnServicePendingUpdatePauseRequest, ThreadOption.BackgroundThread);
            mChannelFactory = mServiceConnector.MakeDeviceChannelFactory(serviceConnectionParams, mCallbackHandler);
            mRetryTimer = new OneShotTimer(OnRetryTimeoutExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mFileTransferWaitTimer = new OneShotTimer(OnFileTransferConditionWaitTimeoutExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mPendingUpdateEventLogWaitTimer = new OneShotTimer(OnPendingUpdateEventLogWaitTimerExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mAutoConnectionMode = immediateConnect;
            if (immediateConnect)
            {
                Log.Write("Starting backgroundprocess to connect to service");
                // A background thread does not keep the process alive; it runs BackgroundProcess
                // until mCancel is set.
                var t = new Thread(BackgroundProcess)
                {
                    IsBackground = true,
                    Name = "ServiceConnectionBackgroundThread",
                };
                t.Start();

                // Log rollover and service-fault notifications matter only when this instance
                // manages its own connection, so they are subscribed only in that mode.
                Log.LogRolloverEvent += OnLogRolloverEvent;
                mInfo.EventManager.GetEvent<Events.ServiceConnectionFaultedEvent>().Subscribe(OnServiceConnectionFaultedEvent, ThreadOption.BackgroundThread);
            }
            else
            {
                Log.Write("Immediate connect was NOT requested");
            }
        }

        private void OnServicePendingUpdatePauseRequest(bool isPaused)
        {
            // The new value takes effect before the next pending update, because
            // FlushTopPriorityPendingUpdate checks the flag before handling each one.
            Log.Write(Log.Type.DETAIL, $"Setting PendingUpdatePauseRequest to {isPaused}");
            mPendingUpdatePauseRequested = isPaused;
        }

        private void OnLogRolloverEvent()
        {
            // Hands IDLE, instead of the last failure code, to the next TryServiceOp call.
            mLastConnectionAttemptResultCode = ConditionCodes.IDLE;
        }

        /// <summary>
        /// The cancel flag is set before the final pulse so the woken thread takes the exit path
        /// and closes the channel if connected. Timers are disposed and nulled, which the
        /// null-conditional timer calls elsewhere tolerate.
        /// </summary>
        public void Dispose()
        {
            mCancel = true;

            Log.LogRolloverEvent -= OnLogRolloverEvent;
            if (mRetryTimer != null)
            {
                mRetryTimer.Dispose();
                mRetryTimer = null;
            }

            if (mFileTransferWaitTimer != null)
            {
                mFileTransferWaitTimer.Dispose();
                mFileTransferWaitTimer = null;
            }

            if (mPendingUpdateEventLogWaitTimer != null)
            {
                mPendingUpdateEventLogWaitTimer.Dispose();
                mPendingUpdateEventLogWaitTimer = null;
            }

            if (mInfo != null)
            {
                mInfo.EventManager.GetEvent<Events.EventUpdateEvent>().Unsubscribe(OnEventUpdate);
                mInfo.EventManager.GetEvent<Events.FileTransferRequestUpdateEvent>().Unsubscribe(OnFileRequestUpdate);
                mInfo.EventManager.GetEvent<Events.ServiceConnectionPulseEvent>().Unsubscribe(OnServicePulseRequest);
                mInfo.EventManager.GetEvent<Events.ServiceConnectionFaultedEvent>().Unsubscribe(OnServiceConnectionFaultedEvent);
                mInfo.EventManager.GetEvent<Events.ServiceDiagnosticsRequestEvent>().Unsubscribe(OnServiceDiagnosticsRequested);
                mInfo.EventManager.GetEvent<Events.ServicePendingUpdatePauseRequestEvent>().Unsubscribe(OnServicePendingUpdatePauseRequest);
            }

            mCallbackHandler = null;

            // Without this pulse the background thread could stay in Monitor.Wait indefinitely and
            // never see mCancel.
            KickBackgroundProcess();
        }

        /// <summary>
        /// Only wakes the background thread, which makes the attempt. Nothing happens when
        /// immediateConnect was false, because no thread is waiting.
        /// </summary>
        public void TryConnect()
        {
            KickBackgroundProcess();
        }

        /// <summary>
        /// Creates a channel lazily when none exists and hooks Closed and Faulted so a broken
        /// channel drops the connection. This method does not call Connect or authenticate; it only
        /// returns whatever channel is current.
        /// </summary>
        public IDeviceService GetServiceInterface()
        {
            if (DeviceService == null)
            {
                if (mChannelFactory != null)
                {
                    DeviceService = mChannelFactory.CreateChannel();
                    ((ICommunicationObject)DeviceService).Closed += OnChannelClosed;
                    ((ICommunicationObject)DeviceService).Faulted += OnChannelClosed;
                }
                else
                {
                    Log.Write(Log.Type.ERROR, "Channel factory does not exist");
                }
            }
            return DeviceService;
        }

        private void OnRetryTimeoutExpired()
        {
            // The retry timer is one-shot, so BackgroundProcess or the IsConnected setter arms it
            // again after each failed attempt.
            if (!IsConnected && !mCancel)
            {
                KickBackgroundProcess();
            }
        }

        private void OnFileTransferConditionWaitTimeoutExpired()
        {
            // Ends the file-transfer back-off; clearing the flag lets the next pass try transfers
            // again, and the kick starts that pass at once when connected.
            mFileTransferConditionWaitActive = false;
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        private void OnPendingUpdateEventLogWaitTimerExpired()
        {
            // Ends the update and event-log back-off in the same way as the file-transfer timer.
            mPendingUpdateEventLogConditionWaitActive = false;
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        /// <summary>
        /// Handlers are removed before Close so a deliberate close does not call OnChannelClosed
        /// and mark the connection broken. Close can throw, and both callers catch that.
        /// </summary>
        private void CloseChannel()
        {
            Log.Write("Channel closing ...");
            var channel = (ICommunicationObject)DeviceService;
            channel.Faulted -= OnChannelClosed;
            channel.Closed -= OnChannelClosed;
            channel.Close();
            Log.Write("Channel closed");
        }

        /// <summary>
        /// Each pass connects when needed, runs the post-connect downloads right after a success,
        /// flushes all queued data, re-arms the retry timer while disconnected, then sleeps until
        /// pulsed.
        /// </summary>
        private void BackgroundProcess()
        {
            while (true)      //the service connection load/download cycle should never permanently end
            {
                if (mCancel)
                {
                    Log.Write("Service connection background process exiting");

                    try
                    {
                        // When cancellation follows a software update download, IsConnected is
                        // false, so only a log line is written.
                        if (IsConnected)
                        {
                            CloseChannel();
                        }
                        else
                        {
                            Log.Write("Channel not connected");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }

                    return;
                }

                if (!IsConnected)
                {
                    ConnectToServiceWrapConditions();

                    // The post-connect downloads run only on the pass that made the connection.
                    if (IsConnected)
                    {
                        PostConnectionDownloadWrapConditions();
                    }
                }

                // The connection can drop mid-pass, so IsConnected is checked again before every
                // stage.
                if (IsConnected) FlushDataToService();

                if (IsConnected == false)
                {
                    // Covers attempts that failed without IsConnected changing, where the setter
                    // never ran and so never started the timer.
                    mRetryTimer?.Start();
                }

                // The pending check and the Wait share the lock that KickBackgroundProcess takes,
                // so a pulse cannot slip in between deciding to sleep and sleeping.
                lock (mLockObject)
                {
                    DeviceDataToServicePendingValues isAnyDataPending = IsAnyDataPending();

                    if (!mCancel)
                    {
                        // Sleeps when disconnected, when nothing is pending, or when every pending
                        // category is in back-off. Example: with FILE_TRANSFER pending, its wait
                        // active and no updates pending, it waits; with the same data but the wait
                        // cleared, it loops again at once.
                        if (!IsConnected ||
                            isAnyDataPending == DeviceDataToServicePendingValues.NONE ||
                            ((mFileTransferConditionWaitActive || !isAnyDataPending.HasFlag(DeviceDataToServicePendingValues.FILE_TRANSFER)) &&
                             (mPendingUpdateEventLogConditionWaitActive || !isAnyDataPending.HasFlag(DeviceDataToServicePendingValues.PENDING_UPDATES_OR_EVENT_LOGS))))
                        {
                            Monitor.Wait(mLockObject);
                        }
                    }
                }
            }
        }

        private void PostConnectionDownloadWrapConditions()
        {
            // After a failure the flag stays set, but it is checked only here, right after a
            // connection. The next successful connect sets it again anyway, so the downloads are
            // retried only on reconnection. The license event fires only when the getter returns a
            // value.
            if (mPostConnectionDownloadPending)
            {
                try
                {
                    if (new LicenseGetter(mInfo, mInfo.GuiType).ForceGetFromService() != null)
                    {
                        mInfo.EventManager.GetEvent<Events.LicenseRefreshedEvent>().Publish(null);
                    }
                    DeviceKeyGetter.DownloadFromService(mInfo);
                    mPostConnectionDownloadPending = false;
                }
                catch (ToolControlException ex)
                {
                    Log.Write(ex);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        private DeviceDataToServicePendingValues IsAnyDataPending()
        {
            // Asks the event-log database which categories of outgoing data exist.
            // BackgroundProcess tests the returned flag set for FILE_TRANSFER and
            // PENDING_UPDATES_OR_EVENT_LOGS.
            using (var dbConnection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var eventDb = new EventLogDb(dbConnection);
                return eventDb.IsAnyServiceUpdates();
            }
        }

        /// <summary>
        /// Creates a monitor without starting or reporting it; OnServiceDiagnosticsRequested sends
        /// these directly as information lines.
        /// </summary>
        private DiagnosticTestMonitor GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests test, string details)
        {
            return ServiceConnectDiagnosticsVM.TestMonitorFactory(test, ConditionLocations.SERVICE_CONNECTION, details);
        }

        /// <summary>
        /// Replaces the current monitor, so FinishDiagnostics always applies to the latest test
        /// started. The bool passed to Start and Finish tells whether a diagnostics view is
        /// listening.
        /// </summary>
        private DiagnosticTestMonitor StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests test, string details = null)
        {
            mCurrentDiagnosticsMonitor = GenerateMonitor(test, details);
            mCurrentDiagnosticsMonitor.Start(mDiagnosticsCallback != null);
            mDiagnosticsCallback?.Invoke(mCurrentDiagnosticsMonitor);
            return mCurrentDiagnosticsMonitor;
        }

        private void FinishDiagnostics(ConditionCodes result)
        {
            mCurrentDiagnosticsMonitor?.Finish(result, null, mDiagnosticsCallback != null);
        }

        /// <summary>
        /// Builds a fresh channel, optionally runs network tests, calls Connect, authenticates by
        /// token when the versions match, then either downloads a newer software version or
        /// completes the connection. Every error propagates to TryServiceOp in
        /// ConnectToServiceWrapConditions.
        /// </summary>
        private void ConnectToService()
        {
            if (!IsConnected)
            {
                // The old channel's handlers are removed so its later close or fault cannot break
                // the new connection.
                if (DeviceService != null)
                {
                    ((ICommunicationObject)DeviceService).Closed -= OnChannelClosed;
                    ((ICommunicationObject)DeviceService).Faulted -= OnChannelClosed;
                }

                StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.ChannelCreate);
                mCurrentDiagnosticsMonitor.UpdateDetails(mServiceConnectionParams.DisplayDetails);
                DeviceService = mChannelFactory.CreateChannel();
                ((ICommunicationObject)DeviceService).Closed += OnChannelClosed;
                ((ICommunicationObject)DeviceService).Faulted += OnChannelClosed;
                FinishDiagnostics(ConditionCodes.IDLE);

                // The extra network tests run only while a diagnostics view is listening, and only
                // a failed TCP test stops the attempt.
                if (mDiagnosticsCallback != null)
                {
                    if (mServiceTimeSyncer != null)
                    {
                        var timeSyncMonitor = StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.TimeSync);
                        mServiceTimeSyncer.UpdateTimeSyncStatus(mServiceConnectionParams.ComputerName, timeSyncMonitor);
                    }

                    if (!ServiceConnectionDiagnostics.TcpPingTest(mServiceConnectionParams.ComputerName, mServiceConnectionParams.Port,
                            StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.TcpPing), 8000))
                    {
                        // The TCP condition is saved before StartDiagnostics replaces the current
                        // monitor. The ping test only adds information, and the ServiceConnect
                        // monitor is started so ConnectToServiceWrapConditions finishes it with
                        // the thrown condition.
                        ConditionCodes tcpFailureCode = mCurrentDiagnosticsMonitor.Result.Condition;
                        ServiceConnectionDiagnostics.PingTest(mServiceConnectionParams.ComputerName,
                            StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.Ping));
                        StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.ServiceConnect);
                        throw new ToolControlException( new ConditionInfo(tcpFailureCode, ConditionLocations.SERVICE_CONNECTION, null));
                    }
                }

                StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.ServiceConnect);
                WcfBasicConnectionInfo connectInfo = null;
                // Connect returns the service's software version and the streaming port used
                // below.
                connectInfo = DeviceService.Connect(mSerialNumber, CURRENT_SOFTWARE_VERSION);

                try
                {
                    // Token authentication is attempted only when the versions match; a mismatch
                    // goes straight to the update path.
                    if (connectInfo.SoftwareVersion == CURRENT_SOFTWARE_VERSION)
                    {
                        try
                        {
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.TokenConnect(mInfo.DeviceParameters.DeviceTokenString, mSerialNumber, CURRENT_SOFTWARE_VERSION));
                        }
                        catch (ToolControlException tce)
                        {
                            // A token rejected with INVALID_TOKEN gets one recovery attempt. A JWT
                            // is requested by serial number, saved in the device parameter table
                            // and in memory, then used to authenticate and reconnect. Any other
                            // failure, or a null JWT, is rethrown.
                            if (tce.Condition.Condition == ConditionCodes.INVALID_TOKEN)
                            {
                                var jwtString = DeviceService.JwtTokenRequest(mSerialNumber);
                                if (jwtString != null)
                                {
                                    using (var dbConnection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                    {
                                        dbConnection.Open();
                                        new DeviceParametersDb(dbConnection).UpdateSingleParameter(ParameterNamesDevice.TOKEN, jwtString);
                                    }
                                    mInfo.DeviceParameters.DeviceTokenString = jwtString;
                                    DeviceService.JwtTokenAuthenticate(jwtString);
                                    // The reconnect result replaces connectInfo, so its streaming
                                    // port is the one used below.
                                    connectInfo = DeviceService.TokenConnect(jwtString, mSerialNumber, CURRENT_SOFTWARE_VERSION);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }

                    FinishDiagnostics(ConditionCodes.IDLE);
                    // The streaming factory is built before the version branch because the update
                    // download streams its file through StreamService.
                    mStreamChannelFactory = mServiceConnector.MakeStreamChannelFactory(mServiceConnectionParams, connectInfo.StreamingPort);

                    if (connectInfo.SoftwareVersion != CURRENT_SOFTWARE_VERSION)
                    {
                        StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.SoftwareDownload);
                        // A version already downloaded is not fetched again; the diagnostics line
                        // only reports a pending restart.
                        if (!connectInfo.SoftwareVersion.Equals(mSoftwareUpdatePending))
                        {
                            HandleSoftwareMismatch(connectInfo.SoftwareVersion);
                            mCurrentDiagnosticsMonitor.UpdateDetails(GUIStrings.Downloading + " " + GUIStrings.Complete);
                        }
                        else
                        {
                            mCurrentDiagnosticsMonitor.UpdateDetails(GUIStrings.Restart + " " + GUIStrings.Pending);
                        }
                        FinishDiagnostics(ConditionCodes.IDLE);
                    }
                    else
                    {
                        // The service matches our version again, so an earlier pending-update
                        // notice is withdrawn by publishing null.
                        if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
                        {
                            mSoftwareUpdatePending = null;
                            mInfo.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Publish(null);
                        }

                        Log.Write("Requesting stream token");
                        mInfo.StreamToken = DeviceService.StreamTokenRequest();

                        Log.Write("Requesting service info");
                        ServiceInfo = DeviceService.GetServiceInfo();

                        // Setting IsConnected last means listeners see a connection only after the
                        // stream token and service info are in place. The setter also stops the
                        // retry timer and publishes the status.
                        mPostConnectionDownloadPending = true;

                        IsConnected = true;
                        Log.Write("Connected to Service");
                    }
                }
                catch (Exception)
                {
                    // Any failure after Connect closes the channel, ignores errors from closing,
                    // and rethrows so the caller records the condition.
                    try
                    {
                        CloseChannel();
                    }
                    catch (Exception) { }
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps one connection attempt in TryServiceOp, which turns exceptions into a condition
        /// code. On failure the current test's monitor gets that code. The sentinel monitor always
        /// finishes with the overall result, and the current monitor is then cleared.
        /// </summary>
        private void ConnectToServiceWrapConditions()
        {
            var sentinelMonitor = StartDiagnostics(ServiceConnectDiagnosticsVM.DiagnosticTests.TestStartSentinel);
            mLastConnectionAttemptResultCode = mInfo.ServiceWrapper.TryServiceOp(ConditionLocations.SERVICE_CONNECTION,
                ConnectToService, out _, mLastConnectionAttemptResultCode).Condition;

            if (mLastConnectionAttemptResultCode != ConditionCodes.IDLE)
            {
                FinishDiagnostics(mLastConnectionAttemptResultCode);
            }
            sentinelMonitor.Finish(mLastConnectionAttemptResultCode, null, mDiagnosticsCallback != null);
            mCurrentDiagnosticsMonitor = null;

            // A deactivated device stops connecting for good and asks the application to shut
            // down.
            if (mLastConnectionAttemptResultCode == ConditionCodes.DEVICE_DEACTIVATED)
            {
                Log.Write(Log.Type.DETAIL, "Service connection attempt notified device of deactivation. Requesting shutdown.");
                mCancel = true;
                mInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.OPERATOR_REQUEST, "ConnectToServiceWrapConditions"));
            }
            else if (!mInitialConnectionAttemptMade && mLastConnectionAttemptResultCode != ConditionCodes.IDLE)
            {
                mInitialConnectionAttemptMade = true;
                IsConnected = false;
            }
        }

        private void HandleSoftwareMismatch(string newSoftwareVersion)
        {
            // Throws when the update is reported incompatible, so ConnectToService closes the
            // channel and the condition is recorded.
            var compatibilityIssue = UpdateFileGetter.CheckForUpdateCompatibility(CURRENT_SOFTWARE_VERSION, newSoftwareVersion, mInfo);
            if (compatibilityIssue != null && compatibilityIssue.Condition != ConditionCodes.IDLE)
            {
                throw new ToolControlException(compatibilityIssue);
            }

            Log.Write($"Downloading software update for version {newSoftwareVersion}");
            new UpdateFileGetter(mInfo.ApplicationType.GetUpdateFileType(), new StreamingInfoBasic(StreamService, mInfo.StreamToken)).Execute();
            Log.Write($"Software update download complete, publishing pending update event");
            // Setting mCancel makes the background loop exit on its next check, so no further
            // connection attempts are made after the download.
            mCancel = true;
            mSoftwareUpdatePending = newSoftwareVersion;
            mInfo.EventManager.GetEvent<Events.SoftwareUpdatePendingEvent>().Publish(newSoftwareVersion);
        }

        private void OnFileRequestUpdate(object[] obj)
        {
            // A new or changed transfer request ends the file-transfer back-off immediately, then
            // wakes the thread like any other update.
            mFileTransferConditionWaitActive = false;
            OnEventUpdate(obj);
        }

        private void OnEventUpdate(object[] obj)
        {
            // Ignored while disconnected, because the retry timer drives the next pass then.
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        private void OnServicePulseRequest(bool bypassTimer)
        {
            // bypassTimer lets a caller force a pass while disconnected, which starts an immediate
            // connection attempt instead of waiting for the retry timer.
            if (IsConnected | bypassTimer)
            {
                KickBackgroundProcess();
            }
        }

        /// <summary>
        /// Repeats while file transfers keep being processed, and each pass first drains updates
        /// and event logs, so items queued during a long transfer still go out. The loop ends when
        /// FlushFileTransferWrapConditions returns false, which follows at the latest one pass
        /// after a failure because the failure starts the back-off.
        /// </summary>
        private void FlushDataToService()
        {
            using (var dbConnection = ToolControl.Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var somethingStillPending = true;
                while (somethingStillPending && !mCancel)
                {
                    FlushUpdatesAndEventLogsWrapConditions(dbConnection);

                    if (IsConnected)
                    {
                        somethingStillPending = FlushFileTransferWrapConditions(dbConnection);
                    }
                    else
                    {
                        somethingStillPending = false;       // bailing out because exception threw in the wrapper
                    }
                }
            }
        }

        /// <summary>
        /// Drains pending updates one at a time by priority until none remain or cancellation.
        /// eventLogRefreshRequired becomes true if any handled update remapped a local tool id.
        /// </summary>
        private void FlushPendingUpdates(DbConnection dbConnection, out bool eventLogRefreshRequired)
        {
            eventLogRefreshRequired = false;
            while (!mCancel && FlushTopPriorityPendingUpdate(dbConnection, out bool idRemapRequired))
            {
                eventLogRefreshRequired |= idRemapRequired;
            }
        }

        /// <summary>
        /// Returns true when an update was found, whether it was sent, deleted or skipped for a
        /// pause, so the caller keeps looping. It returns false only for an empty queue. Exceptions
        /// are logged and rethrown, and the current row stays for a later pass unless it was
        /// already deleted.
        /// </summary>
        private bool FlushTopPriorityPendingUpdate(DbConnection dbConnection, out bool idRemapRequired)
        {
            idRemapRequired = false;
            var pendingUpdateDb = new PendingUpdateDb(dbConnection);
            var priorityPendingUpdate = pendingUpdateDb.GetTopPriority();
            if (priorityPendingUpdate != null)
            {
                // While paused, the one-second sleep and the true result keep FlushPendingUpdates
                // spinning without sending anything or releasing the thread.
                if (mPendingUpdatePauseRequested)
                {
                    Thread.Sleep(1000);
                    return true;
                }

                try
                {
                    switch (priorityPendingUpdate.UpdateType)
                    {
                        case PendingUpdateTypes.DEFAULT_TOOL:
                            // Default-tool updates are accepted only for ids below the local
                            // range; any other id is logged as invalid and dropped.
                            if (priorityPendingUpdate.ToolId >= LOCAL_ID_RANGE_START)
                            {
                                Log.Write(Log.Type.ERROR, $"Invalid pending update, devices cannot modify non-local default tools.  Deleting: {priorityPendingUpdate.LogInfo()}");
                                pendingUpdateDb.Delete(priorityPendingUpdate);
                            }
                            else
                            {
                                var wcfDefaultToolGetter = new WcfDefaultToolGetter(dbConnection);
                                var defaultTool = wcfDefaultToolGetter.GetByPrimaryKey(priorityPendingUpdate.UpdateId);
                                // A default tool that no longer exists locally makes the update
                                // moot, so it is dropped.
                                if (defaultTool == null)
                                {
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                                else if (defaultTool.MasterIdDefault < LOCAL_ID_RANGE_START)
                                {
                                    var newLocalParts = new DevicePartNumberSyncer().SyncWithService(DeviceService, mInfo.DbConnectionString, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache);
                                    mInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Publish((newLocalParts, null));
                                }
                                else
                                {
                                    // Among defaults with the same part number and issue behavior,
                                    // the highest id wins. Only if this tool is that one is it
                                    // added to the service; otherwise it is remapped onto the
                                    // existing winner. Example: with ids 100200 and 100350 and
                                    // this tool at 100200, it maps to 100350 without a service
                                    // call.
                                    var defaultsWithSamePartNumberAndIssueBehavior = wcfDefaultToolGetter.FilterByPartNumberAndIssueBehavior(defaultTool.PartNumber, defaultTool.IssueBehavior);
                                    int maxExistingDefaultId = defaultsWithSamePartNumberAndIssueBehavior.Max(e => e.Id);
                                    WcfDefaultTool finalDefaultTool = null;
                                    if (maxExistingDefaultId == defaultTool.Id)
                                    {
                                        finalDefaultTool = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.AddDefaultTool(defaultTool));
                                    }
                                    else
                                    {
                                        finalDefaultTool = defaultsWithSamePartNumberAndIssueBehavior.First(e => e.Id == maxExistingDefaultId);
                                    }
                                    using (var scope = new TransactionScope())
                                    {
                                        // Enlisting the open connection in the ambient transaction
                                        // makes the remap all-or-nothing. The pending row is
                                        // deleted only after the scope commits.
                                        dbConnection.EnlistTransaction(Transaction.Current);
                                        new DevicePartNumberSyncDb(dbConnection, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache).RemapDefaultTool(defaultTool.Id, finalDefaultTool);
                                        scope.Complete();
                                    }
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                            }
                        break;

                        case PendingUpdateTypes.POCKET_SYNC:
                            var drawerNumber = priorityPendingUpdate.UpdateId;
                            // Drawer numbers above 14 are logged as invalid; the update is still
                            // deleted below, without syncing.
                            if (drawerNumber > 14)
                            {
                                Log.Write(Log.Type.ERROR, $"Invalid pending update, drawer number exceeds max value.  Deleting: {priorityPendingUpdate.LogInfo()}");
                            }
                            else
                            {
                                // For this update type the ToolId column carries the responsible
                                // employee id.
                                var responsibleEmployeeId = priorityPendingUpdate.ToolId;
                                var drawerSyncDb = new DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache);
                                var devicePocketSyncInfo = drawerSyncDb.GetDrawerSyncInfoForService(drawerNumber, mInfo.DeviceLocation.Id);
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    Log.Write($"About to sync drawer {drawerNumber} to service, employeeId {responsibleEmployeeId}");
                                    Log.Write($"Syncing {devicePocketSyncInfo.PocketInfo.Count} pockets with {devicePocketSyncInfo.PalletInfo?.Count ?? 0} pallet relationships to service");
                                    // The service returns the full pocket set for the drawer. It
                                    // is written back locally in one transaction before cached
                                    // pockets for that drawer are invalidated.
                                    List<WcfPocketSyncData> fullSyncDataSetFromService = DeviceService.SyncDeviceDrawer(devicePocketSyncInfo, responsibleEmployeeId);
                                    Log.Write("Service returned drawer sync data, processing...");
                                    using (var scope = new TransactionScope())
                                    {
                                        dbConnection.EnlistTransaction(Transaction.Current);
                                        new DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache).RemapDevicePockets(fullSyncDataSetFromService);
                                        scope.Complete();
                                    }
                                    mInfo.EventManager.GetEvent<Events.InvalidateCachedPocketsForDrawerDataEvent>().Publish(drawerNumber);
                                    Log.Write("Done syncing drawer to service");
                                });
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        case PendingUpdateTypes.DEVICE_PARAMETERS:
                            var parameterDb = new DeviceParametersDb(dbConnection);
                            // Sends every parameter whose name is marked as backed up, read fresh
                            // from the database, whichever one changed.
                            var backedUpParameters = Enum.GetValues(typeof(ParameterNamesDevice)).Cast<ParameterNamesDevice>().Where(pn => pn.IsBackedUp()).Select(pn => parameterDb.Get(pn)).ToList();
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.BackupDeviceParameters(backedUpParameters));
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        case PendingUpdateTypes.COMPARTMENT:
                            // Handled elsewhere, with the connection and the pending-update table
                            // passed in; this case deletes nothing itself.
                            CompartmentPendingUpdateHandler.Execute(dbConnection, pendingUpdateDb, DeviceService);
                            break;

                        case PendingUpdateTypes.POCKET_UPDATE:
                            var wcfPocketGetter = new WcfPocketGetter(dbConnection);
                            // Pocket updates send the current row if it still exists; the update
                            // is deleted either way, and drawer-data updates below work the same
                            // way.
                            var pocket = wcfPocketGetter.GetByPrimaryKey(priorityPendingUpdate.UpdateId);
                            if (pocket != null)
                            {
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.UpdatePocket(pocket));
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.DRAWER_DATA:
                            var drawerDataDb = new DrawerDataDb(dbConnection);
                            var drawerData = drawerDataDb.GetByDrawerNumber(priorityPendingUpdate.UpdateId);
                            if (drawerData != null)
                            {
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.UpdateDrawerData(drawerData));
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.TOOL_PAWN:
                        case PendingUpdateTypes.TOOL_STATUS:
                        case PendingUpdateTypes.TOOL_KIT_TOOLS:
                        case PendingUpdateTypes.TOOL_QUANTITY:
                        case PendingUpdateTypes.TOOL_POCKET:
                        case PendingUpdateTypes.TOOL_MAINTENANCE:
                        case PendingUpdateTypes.TOOL_ISSUED_TO:
                            // All per-tool change types share one handler, which merges every
                            // queued change for the tool into a single update.
                            HandleToolPendingUpdate(priorityPendingUpdate.ToolId, pendingUpdateDb, dbConnection, out idRemapRequired);
                            break;
                        case PendingUpdateTypes.TOOL_DEACTIVATION:
                            var wcfToolGetter = new WcfToolGetter(dbConnection);
                            var tool = wcfToolGetter.GetByPrimaryKey(priorityPendingUpdate.ToolId);
                            // The tool is marked deactivated locally, logged with id -1, and the
                            // service is then told the responsibility change is complete. A tool
                            // missing locally still gets the completion call and the row is
                            // deleted.
                            if (tool != null)
                            {
                                tool.Deactivated = true;
                                new ToolUpdater(new WcfToolUpdate()
                                {
                                    ToolID = priorityPendingUpdate.ToolId,
                                    Tool = tool
                                }, mInfo.UserDefinedFieldCache, false, false).ManageUpdate(new LogInfo(dbConnection, -1, DateTime.UtcNow));
                            }
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId));
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.TOOL_RESPONSIBILITY:
                            var updateID = priorityPendingUpdate.UpdateId;
                            var newHomeLocationId = priorityPendingUpdate.LocationId;
                            // Fetches the tool and, recursively, every kit child. Each tool is
                            // added after its children have been visited, so children come before
                            // their parent in the list.
                            var requestedTools = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                var tools = new List<WcfToolUpdate>();
                                GetToolUpdatesRecursive(priorityPendingUpdate.ToolId);
                                return tools;

                                void GetToolUpdatesRecursive(int toolId)
                                {
                                    var wcfToolUpdate = DeviceService.GetToolUpdate(toolId);
                                    if (wcfToolUpdate.KitTools != null)
                                    {
                                        foreach (var kitTool in wcfToolUpdate.KitTools)
                                        {
                                            GetToolUpdatesRecursive(kitTool.ChildId.Value);
                                        }
                                    }
                                    tools.Add(wcfToolUpdate);
                                }
                            });
                            var logInfo = new LogInfo(dbConnection, updateID, DateTime.UtcNow);
                            // Change logs are built from the tools as the service sent them,
                            // before the location fields are rewritten below.
                            var logs = ToolResponsibilityRequester.LogChanges(logInfo, requestedTools.Select(t => t.Tool).ToList(), new WcfToolResponsibilityUpdate(requestedTools.Select(t => t.ToolID).ToList(), newHomeLocationId, true));
                            // Takes the tools over to this device by setting device and home
                            // location. Each kit link's top parent is reset to its direct parent,
                            // and RefreshAllTopParentIds later recomputes it across the table.
                            requestedTools.ForEach(t =>
                            {
                                t.Tool.DeviceLocationID = mInfo.DeviceLocation.Id;
                                t.Tool.HomeLocationID = newHomeLocationId;
                                if (t.KitTools != null)
                                {
                                    foreach (var kitTool in t.KitTools)
                                    {
                                        kitTool.TopParentId = kitTool.ParentId;
                                    }
                                }
                            });
                            try
                            {
                                // The service is updated first. Only if that succeeds are the
                                // local tools, top-parent ids, event logs and the pending-row
                                // deletion committed together.
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdateTools(requestedTools.Select(t => new WcfToolUpdate() { ToolID = t.ToolID, Tool = t.Tool }).ToList());
                                    DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId);
                                });
                                using (var scope = new TransactionScope())
                                {
                                    dbConnection.EnlistTransaction(Transaction.Current);
                                    requestedTools.ForEach(t =>
                                    {
                                        var updater = new ToolUpdater(t, mInfo.UserDefinedFieldCache);
                                        updater.ManageUpdate(logInfo);
                                    });
                                    new ToolsParentChildDb(dbConnection).RefreshAllTopParentIds();
                                    new EventLogDb(logInfo.DbConnection).AddEventLogs(logs);
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                    scope.Complete();
                                }
                                // GUI events fire after the commit so listeners read committed
                                // data.
                                requestedTools.ForEach(t => ToolGuiUpdater.FireEvents(mInfo.EventManager, t));
                                mInfo.EventManager.GetEvent<Events.EventUpdateEvent>().Publish(logs.ToArray());
                            }
                            catch (ToolControlValidationException e)
                            {
                                if (e.ValidationErrors.Any(err => err.Type == ValidationErrorTypes.SERVICE_ASSIGNED && err.Field == FieldTypes.RESPONSIBLE_ID))
                                {
                                    //this is an acceptable service validation error, just in sync and synced down, let it go and remove the update
                                    Log.Write(e);
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                                else
                                {
                                    //This is an unknown service validation error, bubble up the error.
                                    throw;
                                }
                            }
                            break;
                        case PendingUpdateTypes.BATTERY_UPDATE:
                            // Reports the whole battery table, not just the changed entry.
                            var batteryUpdates = new BatteryDb(dbConnection).GetListOfAll();
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.ReportBatteryStatus(batteryUpdates));
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.SESSION:
                            // UpdateId is sent as the session value, with the update's time
                            // formatted as an archive timestamp.
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.ReportSession(new WcfSession(mInfo.DeviceLocation.Id, priorityPendingUpdate.UpdateId, mInfo.Device.SerialNumber, ArchiveImageFileOps.GetTimeStampString(priorityPendingUpdate.TimeUpdated))));
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        case PendingUpdateTypes.POCKET_SIGNATURE:
                            var pocketSignature = new PocketSignaturesDb(dbConnection, mInfo.DeviceLocation.Id).GetByPocketId(priorityPendingUpdate.UpdateId);
                            if (pocketSignature != null)
                            {
                                var pocketSignatures = new List<WcfPocketSignature> { pocketSignature };
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.UpdatePocketSignatures(pocketSignatures));
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.DRAWER_ROIS:
                            var roiDrawerNumber = priorityPendingUpdate.UpdateId;
                            // Same drawer-number limit as POCKET_SYNC; the ROI sync info is
                            // gathered with employee id -1 and the row is deleted either way.
                            if (roiDrawerNumber > 14)
                            {
                                Log.Write(Log.Type.ERROR, $"Invalid pending update, drawer number exceeds max value.  Deleting: {priorityPendingUpdate.LogInfo()}");
                            }
                            else
                            {
                                var devicePocketSyncInfo = new DeviceToolSyncDb(dbConnection, -1, mInfo.UserDefinedFieldCache).GetDrawerSyncInfoForService(roiDrawerNumber, mInfo.DeviceLocation.Id);
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.UpdateDrawerRois(devicePocketSyncInfo));
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.DEVICE_UPDATE:
                            // Sends the stored device record with a fresh last-connect time and
                            // our software version; the row is deleted whether or not the record
                            // exists.
                            var deviceInfo = new WcfDeviceGetter(dbConnection).GetByPrimaryKey(mInfo.Device?.SerialNumber ?? "z");        //Gets serial number from stored device for this hore
                            if (deviceInfo != null)
                            {
                                deviceInfo.LastConnect = DateTime.UtcNow;
                                deviceInfo.SoftwareVersion = CURRENT_SOFTWARE_VERSION;
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.DeviceUpdate(new WcfDeviceUpdate { Device = deviceInfo }));
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        default:
                            // Unknown types are dropped so they cannot block the queue.
                            Log.Write(Log.Type.ERROR, "Deleting unexpected pending update: " + priorityPendingUpdate.LogInfo());
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                    }
                }
                catch (CommunicationObjectFaultedException e)
                {
                    Log.Write(Log.Type.ERROR, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + e.Message);
                    throw;
                }
                catch (CommunicationObjectAbortedException e)
                {
                    Log.Write(Log.Type.ERROR, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + e.Message);
                    throw;
                }
                catch (ToolControlException e)
                {
                    Log.Write(Log.Type.ERROR, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + "\n Service threw " + e.Message);
                    throw;
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.ERROR, $"Pending update request failed: {priorityPendingUpdate.LogInfo()}\n Unexpected exception: {e}");
                    throw;
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one WcfToolUpdate carrying only the parts named by the queued update types, each
        /// read fresh from the database.
        /// </summary>
        private WcfToolUpdate CombinePendingUpdatesForSingleTool(DbConnection dbConnection, List<WcfPendingUpdate> updates, int toolId)
        {
            var wcfToolGetter = new WcfToolGetter(dbConnection, null, null);
            var updateResult = new WcfToolUpdate { ToolID = toolId };
            // For ids below the local range only the tool row is sent. RemoveAll edits the
            // caller's list in place, so HandleToolPendingUpdate later deletes only the TOOL_PAWN
            // entries.
            if (toolId < LOCAL_ID_RANGE_START)
            {
                //tool update can only be a deactivation so just reload it fresh from the device for that instance
                updateResult.Tool = wcfToolGetter.GetByPrimaryKey(toolId);

                //delete other updates for this tool, there shouldn't be any, but just in case
                updates.RemoveAll(u => u.UpdateType != PendingUpdateTypes.TOOL_PAWN);
            }
            else
            {
                // Each type fills its own field, so order does not matter and duplicates only
                // reload the same data.
                foreach (var update in updates)
                {
                    switch (update.UpdateType)
                    {
                        case PendingUpdateTypes.TOOL_PAWN:
                            updateResult.Tool = wcfToolGetter.GetByPrimaryKey(toolId);
                            if (updateResult.Tool == null)
                            {
                                //the tool creation does not sync down because it has since been deactivated
                                //we need to send up a new instance with the latest local tool id but deactivate it
                                //the service will compare the 2 tools, see the tool doesn't exist and return the local tool id
                                updateResult.Tool = new WcfTool(toolId) { Deactivated = true };
                            }
                            break;
                        case PendingUpdateTypes.TOOL_ISSUED_TO:
                            updateResult.UpdateIssuedTool = true;
                            updateResult.IssuedTool = new IssuedToolDb(dbConnection).GetById(toolId);
                            break;
                        case PendingUpdateTypes.TOOL_MAINTENANCE:
                            updateResult.ToolMaintenances = new WcfToolMaintenanceGetter(dbConnection).FilterByToolId(toolId).ToArray();
                            break;
                        case PendingUpdateTypes.TOOL_POCKET:
                            // A tool without a pocket sends -1.
                            updateResult.PocketIdUpdate = wcfToolGetter.GetByPrimaryKey(toolId).PocketID ?? -1;
                            break;
                        case PendingUpdateTypes.TOOL_QUANTITY:
                            updateResult.QuantityUpdate = wcfToolGetter.GetByPrimaryKey(toolId).Quantity;
                            break;
                        case PendingUpdateTypes.TOOL_STATUS:
                            updateResult.ToolStatuses = new WcfToolStatusGetter(dbConnection).FilterByToolId(toolId).ToArray();
                            break;
                        case PendingUpdateTypes.TOOL_KIT_TOOLS:
                            updateResult.KitTools = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(toolId).ToArray();
                            break;
                    }
                }
            }
            return updateResult;
        }

        /// <summary>
        /// Syncs all queued changes for one tool. If it depends on another un-synced tool, meaning
        /// a parent, kit child or logging tool with an id below the local range, that tool is
        /// synced instead and this one's updates stay queued for a later call. Deactivation and
        /// responsibility rows are excluded because they have their own cases.
        /// </summary>
        private void HandleToolPendingUpdate(int toolId, PendingUpdateDb pendingUpdateDb, DbConnection dbConnection, out bool idRemapRequired)
        {
            var updates = pendingUpdateDb.GetAllUpdatesForToolID(toolId).Where(u => u.UpdateType != PendingUpdateTypes.TOOL_DEACTIVATION && u.UpdateType != PendingUpdateTypes.TOOL_RESPONSIBILITY).ToList();
            var originalToolId = toolId;
            // A tool id below the local range is remapped locally to the id the service returns.
            // Example: for local tool 42, both 42 and the service's id are published afterwards.
            idRemapRequired = originalToolId < LOCAL_ID_RANGE_START;
            var combinedUpdate = new List<WcfToolUpdate> { CombinePendingUpdatesForSingleTool(dbConnection, updates, toolId) };
            var update = combinedUpdate.First();

            //some handling for the device/service tool id being out of sync with the service/device
            var parentToolId = update.Tool?.ParentToolID;
            // Each redirect recurses with the same out parameter, so idRemapRequired reflects the
            // tool actually synced, not the one requested.
            if (parentToolId != null && parentToolId < LOCAL_ID_RANGE_START)
            {
                Log.Write($"Pending tool update for {toolId} has un-synced parent id {parentToolId.Value}.  Syncing parent instead.");
                HandleToolPendingUpdate(parentToolId.Value, pendingUpdateDb, dbConnection, out idRemapRequired);
                return;
            }

            if (update.KitTools != null)
            {
                var unsyncedChild = update.KitTools.FirstOrDefault(kt => kt.ChildId < LOCAL_ID_RANGE_START);
                if (unsyncedChild != null)
                {
                    Log.Write($"Pending kit tool update for {toolId} has un-synced child id {unsyncedChild.Id}.  Syncing child instead.");
                    HandleToolPendingUpdate(unsyncedChild.Id, pendingUpdateDb, dbConnection, out idRemapRequired);
                    return;
                }
            }

            if (update.IssuedTool != null)
            {
                if (update.IssuedTool.LoggingToolId != toolId)
                {
                    if (update.IssuedTool.LoggingToolId < LOCAL_ID_RANGE_START)
                    {
                        Log.Write($"Pending tool update for {toolId} has un-synced logging tool id {update.IssuedTool.LoggingToolId}.  Syncing parent instead.");
                        HandleToolPendingUpdate(update.IssuedTool.LoggingToolId, pendingUpdateDb, dbConnection, out idRemapRequired);
                        return;
                    }
                }
            }

            try
            {
                // The service call comes before the transaction, so if it throws nothing is
                // deleted and the updates stay queued. toolIdConflict also forces a remap, using
                // the conflict event logs.
                var (toolIdConflict, conflictEventLogs) = DeviceToolSyncer.ToolUpdateToServiceHandleInfoConflict(combinedUpdate, DeviceService, out List<WcfToolUpdate> tools);
                using (var scope = new TransactionScope())
                {
                    dbConnection.EnlistTransaction(Transaction.Current);
                    foreach (var pu in updates)
                    {
                        pendingUpdateDb.Delete(pu);
                    }

                    if ((idRemapRequired || toolIdConflict))
                    {
                        new DeviceToolSyncDb(dbConnection, -1, mInfo.UserDefinedFieldCache).RemapDeviceTools(tools, conflictEventLogs);
                    }
                    scope.Complete();
                }

                if (idRemapRequired || toolIdConflict)
                {
                    // Events fire after the commit; the master id is read from the remapped local
                    // row of the first returned tool.
                    var updatedFromService = tools.First();

                    //fire all the stuff
                    var masterId = new WcfToolGetter(dbConnection).GetByPrimaryKey(updatedFromService.Tool.ID).MasterToolID;
                    mInfo.EventManager.GetEvent<Events.MasterToolUpdateEvent>().Publish((new List<int> { masterId }, null));

                    mInfo.EventManager.GetEvent<Events.ToolUpdateEvent>().Publish(new List<int> { updatedFromService.Tool.ID, toolId });     //send both ids, the local id and the replacement id, but the device should have already been updated
                    if (idRemapRequired)
                    {
                        //Checkouts are affected, this check does not get sent up to the service on these id changes
                        mInfo.EventManager.GetEvent<Events.ToolMaintenanceUpdateEvent>().Publish(updatedFromService.Tool.ID);
                    }
                }
            }
            catch (ToolControlValidationException e)
            {
                if (e.ValidationErrors.Any(err => err.Type == ValidationErrorTypes.SERVICE_ASSIGNED && err.Field == FieldTypes.RESPONSIBLE_ID))
                {
                    //this is an acceptable service validation error, just not in sync and synced it down, let it go and remove the pending updates
                    Log.Write(e);
                    updates.ForEach(u => pendingUpdateDb.Delete(u));
                }
                else
                {
                    //This is an unknown service validation error, bubble up the error since there is no way to fix it without user input
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns true after a transfer or after a failure, and false when none is queued or
        /// back-off is active. Every failure starts the back-off, which makes the next call return
        /// false.
        /// </summary>
        private bool FlushFileTransferWrapConditions(DbConnection dbConnection)
        {
            if (!mFileTransferConditionWaitActive)
            {
                try
                {
                    var flushFileTransfer = FlushFileTransfer(dbConnection);
                    // Success clears the FILE_TRANSFER error entry, which may clear the device's
                    // service-connection-error status.
                    UpdateCommunicationError(ConditionLocations.FILE_TRANSFER, new ConditionInfo(ConditionCodes.IDLE, ConditionLocations.FILE_TRANSFER));

                    return flushFileTransfer;
                }
                catch (ToolControlException tce)
                {
                    StartFileTransferConditionWaitTimer();

                    switch (tce.Condition.Condition)
                    {
                        case ConditionCodes.FILE_SYSTEM_ERROR:
                        case ConditionCodes.INVALID_DOWNLOAD_REQUEST:
                            break;      //local file system trouble is not really a communication error as the log would be if it were handled like the catch below that sets these errors
                        default:
                            UpdateCommunicationError(ConditionLocations.FILE_TRANSFER, tce.Condition);
                            break;
                    }
                }
                catch (Exception)
                {
                    StartFileTransferConditionWaitTimer();
                    UpdateCommunicationError(ConditionLocations.FILE_TRANSFER, new ConditionInfo(ConditionCodes.UNKNOWN, ConditionLocations.FILE_TRANSFER, null));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the highest-priority request for this serial number and deletes it unless an
        /// exception is rethrown. Local problems such as missing files, bad arguments or
        /// unsupported operations drop the request; channel faults and most service errors keep it
        /// for a retry.
        /// </summary>
        private bool FlushFileTransfer(DbConnection dbConnection)
        {
            Action<IEventAggregator> runOnSuccess = null;

            var fileTransferDb = new FileTransferRequestDb(dbConnection);
            WcfFileTransferRequest priorityFileTransfer = fileTransferDb.GetTopPriority(mSerialNumber);
            if (priorityFileTransfer == null)
            {
                return false;
            }

            try
            {
                // The returned action, if any, runs only after the request row has been deleted.
                runOnSuccess = DeviceFileTransferrer.PerformFileTransferRequest(priorityFileTransfer, mInfo);
                switch (priorityFileTransfer.Type)
                {
                    case FileTypes.HOST_LOG:
                        if (priorityFileTransfer.DownloadFromService)
                        {
                            priorityFileTransfer.SerialNumber = mSerialNumber;
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.FileTransferComplete(priorityFileTransfer));
                        }
                        break;
                    case FileTypes.BADGE_DEFINITION_FORMAT:             //Can sent to the device the GUI is running on
                        mInfo.EventManager.GetEvent<Events.BadgeFormatFileDownloaded>().Publish(null);
                        break;
                }
            }
            catch (ArgumentException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (System.IO.FileNotFoundException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (NotImplementedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (NotSupportedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (CommunicationObjectFaultedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, isDeleting: false);
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, isDeleting: false);
                // Access denial keeps the request and becomes a condition that the wrapper records
                // as a file-transfer error.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.COULD_NOT_ACCESS_DESTINATION, ConditionLocations.DEVICE_FILE_TRANSFER));
            }

            catch (CommunicationObjectAbortedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, isDeleting: false);
                throw;
            }
            catch (ToolControlException e)
            {
                switch (e.Condition.Condition)
                {
                    // These service answers mean the request can never succeed, so they fall
                    // through to deletion.
                    case ConditionCodes.DIRECTORY_NOT_FOUND:           //Service no longer recognizes the serial number
                    case ConditionCodes.FILE_NOT_FOUND:            //Request sent to service that does not exist
                    case ConditionCodes.UNKNOWN:
                        Log.Write(Log.Type.ERROR, $"Service threw {e.Message}, deleting transfer request: {priorityFileTransfer.LogInfo()}");
                        break;
                    default:
                        Log.Write(Log.Type.ERROR, $"Service threw {e.Message}\n Transfer request will retry later: {priorityFileTransfer.LogInfo()}");
                        throw;
                }
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.ERROR, $"Unexpected exception: {e}\n Transfer request will retry later: {priorityFileTransfer.LogInfo()}");
                throw;
            }
            fileTransferDb.Delete(priorityFileTransfer.ID);

            if (runOnSuccess != null)
            {
                runOnSuccess(mInfo.EventManager);
            }

            return true;
        }

        private void WriteExceptionDataToLog(Exception e, WcfFileTransferRequest request, bool isDeleting = true)
        {
            // isDeleting only changes the log wording.
            Log.Write(Log.Type.ERROR, $"{e.Message}, {(isDeleting ? "deleting" : "")} transfer request: {request.LogInfo()}");
        }

        private void StartFileTransferConditionWaitTimer()
        {
            mFileTransferConditionWaitActive = true;
            // Random.Next has an exclusive upper bound, giving 120 to 299 seconds; a draw of 187,
            // for example, starts a 187000 ms timer. The flag stays set until the timer fires, a
            // new request arrives or the connection state changes.
            var randomSeconds = new Random().Next(2 * 60, 5 * 60);      //use random seconds instead of fixed to dispurse the next retry attempt over time to mitigate a service DoS
            mFileTransferWaitTimer.Start(randomSeconds * 1000);
            Log.Write(Log.Type.DETAIL, $"Starting timer for {randomSeconds} seconds until retrying file transfer again");
        }

        private void StartPendingUpdateEventLogConditionWaitTimer()
        {
            mPendingUpdateEventLogConditionWaitActive = true;
            // Same range as the file-transfer back-off; the flag is cleared when the timer fires
            // or the connection state changes.
            var randomSeconds = new Random().Next(2 * 60, 5 * 60);      //use random seconds instead of fixed to dispurse the next retry attempt over time to mitigate a service DoS
            mPendingUpdateEventLogWaitTimer.Start(randomSeconds * 1000);
            Log.Write(Log.Type.DETAIL, $"Starting timer for {randomSeconds} seconds until retrying updates or event logs again");
        }

        /// <summary>
        /// Skipped during back-off. Each loop reads the next event batch, flushes all pending
        /// updates, then sends the batch. If an update remapped ids, the batch read beforehand may
        /// hold stale ids, so it is dropped and read again. The loop ends when no update remaps and
        /// the batch is empty.
        /// </summary>
        private void FlushUpdatesAndEventLogsWrapConditions(DbConnection dbConnection)
        {
            if (mPendingUpdateEventLogConditionWaitActive == false)
            {
                try
                {
                    var eventDb = new EventLogDb(dbConnection, true);

                    while (true)
                    {
                        var eventBatch = eventDb.GetNextBatch();
                        FlushPendingUpdates(dbConnection, out bool eventLogRefreshRequired);
                        if (!eventLogRefreshRequired)
                        {
                            if (eventBatch.Count > 0)
                            {
                                FlushEventLogBatch(eventBatch, eventDb);
                            }
                            else
                            {
                                UpdateCommunicationError(ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS, new ConditionInfo(ConditionCodes.IDLE, ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS));
                                break;
                            }
                        }
                        UpdateCommunicationError(ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS, new ConditionInfo(ConditionCodes.IDLE, ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS));
                    }
                }
                catch (CommunicationObjectFaultedException)
                {
                    // Channel-level failures break the connection without a back-off, since the
                    // setter clears both wait flags on that transition anyway.
                    BreakConnection();
                }
                catch (CommunicationObjectAbortedException)
                {
                    BreakConnection();
                }
                catch (ProtocolException)
                {
                    BreakConnection();
                }
                catch (ToolControlException e)
                {
                    // Any service condition starts the back-off, but REMOTE_PACKET_SIZE_CAP is not
                    // counted as a communication error.
                    StartPendingUpdateEventLogConditionWaitTimer();
                    switch (e.Condition.Condition)
                    {
                        case ConditionCodes.REMOTE_PACKET_SIZE_CAP:
                            break;      //don't record this as a communication error because it should be self healing by one end, and is more of an issue between the system/state of data on the receiver vs. the connection quality
                        default:
                            UpdateCommunicationError(ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS, e.Condition);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    StartPendingUpdateEventLogConditionWaitTimer();
                    var errorInfo = new ConditionInfo(ConditionCodes.UNKNOWN, ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS, ex.Message);
                    UpdateCommunicationError(ConditionLocations.PENDING_UPDATES_OR_EVENT_LOGS, errorInfo);
                }
            }
        }

        /// <summary>
        /// Nulls ROI ids from the local range, sends the batch, then deletes every log with an id
        /// up to the batch maximum. Example: a batch with ids 7, 8 and 12 deletes ids 12 and below.
        /// A failure deletes nothing and is rethrown after logging.
        /// </summary>
        private void FlushEventLogBatch(List<WcfEventLog> eventBatch, EventLogDb eventDb)
        {
            try
            {
                //the device synchronous ids don't make sense to the service, and may not be unique (due to the service/device using unique id ranges between parent/child db's) and hard to differentiate from existing ids
                eventBatch.ForEach(eb => { if (eb.RoiID < LOCAL_ID_RANGE_START) { eb.RoiID = null; } });

                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.ReportEventLog(eventBatch));
                eventDb.DeleteIdAndBelow(eventBatch.Max(eb => eb.ID));
            }
            catch (CommunicationObjectFaultedException faultException)
            {
                Log.Write(Log.Type.ERROR, faultException.Message);
                throw;
            }
            catch (CommunicationObjectAbortedException abortException)
            {
                Log.Write(Log.Type.ERROR, abortException.Message);
                throw;
            }
            catch (ToolControlException e)
            {
                Log.Write(Log.Type.ERROR, "Service threw " + e.Message);
                throw;
            }
            catch (Exception e)
            {
                Log.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Both Closed and Faulted end up here; the log line is written only if a connection was
        /// actually up.
        /// </summary>
        private void OnChannelClosed(object sender, EventArgs e)
        {
            if (IsConnected)
            {
                Log.Write("Channel closed or faulted");
            }
            BreakConnection();
        }

        private void OnServiceConnectionFaultedEvent(object obj)
        {
            Log.Write(Log.Type.ERROR, "Service connection faulted");
            BreakConnection();
        }

        /// <summary>
        /// Repeated calls are harmless, because the setter's timers and publish run only on a real
        /// transition.
        /// </summary>
        private void BreakConnection()
        {
            if (IsConnected)
            {
                Log.Write("Service connection broken");
                IsConnected = false;
            }
        }

        /// <summary>
        /// IDLE clears a location's entry, and any other condition stores or replaces it. The
        /// SERVICE_CONNECTION_ERROR status is written only when the map goes between empty and
        /// non-empty. Example: FILE_TRANSFER fails, then PENDING_UPDATES_OR_EVENT_LOGS fails, so
        /// the status is set once; clearing one leaves an entry and writes nothing; clearing the
        /// other clears the status.
        /// </summary>
        private void UpdateCommunicationError(ConditionLocations cLocation, ConditionInfo cInfo)
        {
            // Locked because calls come from the background thread and from the callback handler
            // created in the constructor.
            lock (mCommErrorLockObject)
            {
                if (mCommunicationErrors.ContainsKey(cLocation))
                {
                    if (cInfo.Condition == ConditionCodes.IDLE)
                    {
                        mCommunicationErrors.Remove(cLocation);
                    }
                    else
                    {
                        mCommunicationErrors[cLocation] = cInfo;
                    }
                }
                else if (cInfo.Condition != ConditionCodes.IDLE)
                {
                    mCommunicationErrors.Add(cLocation, cInfo);
                }

                if (mCommunicationErrors.Count > 0)
                {
                    if (mCommunicationErrorIsActive != true)
                    {
                        DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.SERVICE_CONNECTION_ERROR, mInfo, mInfo.Device.ToolId.Value, updateTimeSent: true);
                        mCommunicationErrorIsActive = true;
                    }
                }
                else if (mCommunicationErrorIsActive ?? true)
                {
                    DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.SERVICE_CONNECTION_ERROR, mInfo, mInfo.Device.ToolId.Value, updateTimeSent: true);
                    mCommunicationErrorIsActive = false;
                }
            }
        }

        /// <summary>
        /// A non-null callback switches the device into diagnostics mode and null switches it back
        /// to normal. The callback immediately receives a summary of the current state. Only when
        /// disconnected, with no pending update and no cancel, does it also wake the worker, whose
        /// next connection attempt reports every test to the callback.
        /// </summary>
        private void OnServiceDiagnosticsRequested(Action<DiagnosticTestMonitor> diagnosticsCallback)
        {
            var isFirstDelegateInsance = mDiagnosticsCallback == null;
            mDiagnosticsCallback = diagnosticsCallback;

            if (diagnosticsCallback != null)
            {
                mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.ServiceConnectionDiagnostics);
            }
            else
            {
                mInfo.EventManager.GetEvent<Events.ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            }

            if (IsConnected)
            {
                mDiagnosticsCallback?.Invoke(GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests.TestInfo, GUIStrings.ServiceConnection + " " + GUIStrings.OK));
            }
            else if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
            {
                mDiagnosticsCallback?.Invoke(GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests.TestInfo, GUIStrings.SoftwareUpdate + $" ({CURRENT_SOFTWARE_VERSION} => {mSoftwareUpdatePending}) " + GUIStrings.Pending));
            }
            else if (mCancel)
            {
                mDiagnosticsCallback?.Invoke(GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests.TestInfo, GUIStrings.ServiceConnection + " " + GUIStrings.Cancelled));
            }
            else
            {
                // A view replacing an existing one gets no extra summary. The first view is shown
                // an attempt in progress together with its current monitor, or a plain OK line.
                if (isFirstDelegateInsance)
                {
                    if (mCurrentDiagnosticsMonitor != null)
                    {
                        mDiagnosticsCallback?.Invoke(GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests.TestInfo, GUIStrings.Diagnostics + " " + GUIStrings.ServiceConnection + " " + GUIStrings.InProcess));
                        mDiagnosticsCallback?.Invoke(mCurrentDiagnosticsMonitor);
                    }
                    else
                    {
                        mDiagnosticsCallback?.Invoke(GenerateMonitor(ServiceConnectDiagnosticsVM.DiagnosticTests.TestInfo, GUIStrings.Diagnostics + " " + GUIStrings.OK));
                    }
                }

                if (mDiagnosticsCallback != null)
                {
                    KickBackgroundProcess();
                }
            }
        }

        /// <summary>
        /// The only place that pulses the background thread. A pulse while the thread is busy wakes
        /// nothing, but the thread re-checks pending data under the same lock before it sleeps.
        /// </summary>
        private void KickBackgroundProcess()
        {
            lock (mLockObject)
            {
                Monitor.Pulse(mLockObject);
            }
        }
    }
}
