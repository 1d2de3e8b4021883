/*
 * Shows the tests of service-connection attempts in an overlay. On Activate it publishes
 * ServiceDiagnosticsRequestEvent with its OnTestReported callback, and subscribers hand test
 * monitors back through that callback. Each monitor is added to Tests on the thread captured at
 * activation. Closing, by either command, publishes the event again with null before the base
 * finish runs. The nested DiagnosticTests enum and TestMonitorFactory turn a test kind into a
 * monitor named with localized text.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Input;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Diagnostics
{
    //  The service connection's diagnostics: the tests a connection attempt runs, in order. As an overlay it asks the
    //  connection manager for its runs (ServiceDiagnosticsRequestEvent) and lists the tests it reports until closed
    public class ServiceConnectDiagnosticsVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private readonly Action mNetworkSetupAction;
        /// <summary>
        /// Captured in Activate so that reports arriving on other threads can be posted back. It is
        /// null before activation or when the activating thread has no synchronization context.
        /// </summary>
        private SynchronizationContext mUiContext;

        /// <param name="networkSetupAction">opens the network setup; null where there is none</param>
        /// <param name="deviceName">the device the diagnostics are for; null for this one</param>
        public ServiceConnectDiagnosticsVM(IDisplayManagerBase info, Action networkSetupAction, string deviceName, Action<object> closedCallback = null)
            : base(info, 0, closedCallback == null ? null : new Action<OverlayFinishTypes>(finishType => closedCallback(finishType)))
        {
            mNetworkSetupAction = networkSetupAction;
            // Example: with deviceName "X" the title is the localized ServiceConnection, ": ",
            // Diagnostics, then " (X)". With null, nothing is appended.
            Title = GUIStrings.ServiceConnection + ": " + GUIStrings.Diagnostics + (deviceName == null ? "" : " (" + deviceName + ")");
            CloseCommand = info.CommandFactory.Create(x => OnFinished(), ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
            // Finishes the overlay before invoking the setup action. SupportsNetworkSetup tells
            // the view whether an action was given.
            NetworkSetupCommand = info.CommandFactory.Create(x =>
            {
                OnFinished();
                mNetworkSetupAction();
            }, ConditionLocations.SelectCommand, HandlerType.DisplayOverlay_Background, true);
        }

        public string Title { get; }
        public ObservableCollection<DiagnosticTestMonitor> Tests { get; } = new ObservableCollection<DiagnosticTestMonitor>();
        public bool SupportsNetworkSetup => mNetworkSetupAction != null;
        public ICommand CloseCommand { get; }
        public ICommand NetworkSetupCommand { get; }

        public override void Activate()
        {
            base.Activate();
            // Captured before the request is published, so OnTestReported already has the context
            // when the first report arrives.
            mUiContext = SynchronizationContext.Current;
            Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish(OnTestReported);
        }

        private void OnTestReported(DiagnosticTestMonitor monitor)
        {
            // Adds directly when already on the captured thread or when no context was captured.
            // Otherwise it posts the add, so the bound ObservableCollection changes only on the
            // thread that activated the overlay.
            if (mUiContext == null || mUiContext == SynchronizationContext.Current)
            {
                Tests.Add(monitor);
            }
            else
            {
                mUiContext.Post(x => Tests.Add(monitor), null);
            }
        }

        protected override void OnFinished()
        {
            if (!IsFinished)
            {
                // Publishes null in place of the callback, once only: after the base finish has
                // run, IsFinished skips this.
                Info.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Publish(null);
            }
            base.OnFinished();
        }

        /// <summary>
        /// TestInfo has no case of its own in TestName and gets the default Info text.
        /// </summary>
        public enum DiagnosticTests
        {
            TestStartSentinel,
            TestInfo,
            ChannelCreate,
            TimeSync,
            TcpPing,
            Ping,
            ServiceConnect,
            SoftwareDownload,
        }

        /// <summary>
        /// The location becomes the location of the monitor's result condition when Finish runs.
        /// </summary>
        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, ConditionLocations location, string details)
        {
            return new DiagnosticTestMonitor(TestName(test), location, details);
        }

        /// <summary>
        /// Example: TcpPing gives the Tcp and Ping strings joined by a space. TestInfo, and any
        /// value outside the listed cases, falls to the default Info.
        /// </summary>
        private static string TestName(DiagnosticTests test)
        {
            switch (test)
            {
                case DiagnosticTests.TestStartSentinel:
                    return GUIStrings.Diagnostics + " " + GUIStrings.Start;
                case DiagnosticTests.ChannelCreate:
                    return GUIStrings.ServiceHost;
                case DiagnosticTests.TimeSync:
                    return GUIStrings.TimeServer;
                case DiagnosticTests.TcpPing:
                    return GUIStrings.Tcp + " " + GUIStrings.Ping;
                case DiagnosticTests.Ping:
                    return GUIStrings.Ping;
                case DiagnosticTests.ServiceConnect:
                    return GUIStrings.ServiceConnection;
                case DiagnosticTests.SoftwareDownload:
                    return GUIStrings.SoftwareUpdate;
                default:
                    return GUIStrings.Info;
            }
        }
    }
}
