using System;
using System.Collections.Generic;
using GuiShared.Device.Login;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    //  The device program's info object as the shared code uses it
    public interface IDeviceInfoBase : IDisplayManagerBase
    {
        WcfDevice Device { get; }
        WcfLocation DeviceLocation { get; }
        WcfConfig DeviceConfig { get; }
        WcfDeviceParameters DeviceParameters { get; }
        EventLogInfo EventInfo { get; }
        GuiTypes ApplicationType { get; }
        WcfEmployee SessionEmployee { get; }
        bool SupportsDbAccess { get; }

        //  The device's id and the time, for screens and logs
        string IdAndTimeStamp();
        void SaveEventLogToDatabase(WcfEventLog eventLog);
        void SaveEventLogsToDatabase(List<WcfEventLog> eventLogs);

        //  Who is at the device, with the permissions they hold at its location; the session runs from log in to log out
        void SetLoggedInEmployee(WcfEmployee employee, bool[] combinedPermissions);
        void SetLoggedOutEmployee();
        void StartSession(LogInCompleteData logInData);
        void EndSession(DateTime timeStamp, bool duringDiagnostics = false);
        void CloseAllOverlays(OverlayFinishTypes finishType);
    }
}
