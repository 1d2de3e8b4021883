using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Diagnostics
{
    //  The service connection's diagnostics: the tests a connection attempt runs, in order
    public class ServiceConnectDiagnosticsVM
    {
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

        public static DiagnosticTestMonitor TestMonitorFactory(DiagnosticTests test, ConditionLocations location, string details)
        {
            return new DiagnosticTestMonitor(TestName(test), location, details);
        }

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
