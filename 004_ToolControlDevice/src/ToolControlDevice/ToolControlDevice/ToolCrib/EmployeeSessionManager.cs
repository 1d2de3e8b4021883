/*
 * Runs a crib session for the session employee: the constructor tells the service the session
 * began, and a badge of another employee commits the session and keeps that scan. On exit the
 * service is told the session completed with its signature string, and then the kept scan, or
 * null, goes to the completion callback.
 */
using System;
using System.Data.Common;
using System.Linq;
using Common;
using GuiShared;
using ToolControlGUI.ToolCrib;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    //  The session of the employee logged in at the crib, told to the service; another employee's badge scanned commits it,
    //  and that scan is handed on when the session is done
    public class EmployeeSessionManager : BaseEmployeeSessionManager, IToolCribScreenManager
    {
        private readonly Action<UserScanData> mSessionCompleteCallback;
        private UserScanData mPendingScanData;

        public EmployeeSessionManager(IDeviceInfo info, Action<UserScanData> sessionCompleteCallback)
            : base(info, null, info.SessionEmployee, info.DeviceLocation.Id, info.DeviceConfig)
        {
            mSessionCompleteCallback = sessionCompleteCallback;
            // Service calls are made only when there is a service interface; without one no
            // session start is reported.
            if (mInfo.ServiceInterface != null)
            {
                SeatAccessRequestor.SeatSessionStart(mInfo, Employee.Id);
            }
        }

        public bool IsSelected { get; set; }

        public bool AreThereUnsavedChanges()
        {
            // Unsaved means any tool in the session's list is changed.
            return ToolListManager.Tools.Any(t => t.IsChanged);
        }

        protected override void NonSessionEmployeeScanHandler(DbConnection dbConnection, UserScanData scanData, WcfEmployee employee)
        {
            Log.Write($"Employee {employee.Id} scanned during the session of employee {Employee.Id}: committing the session first");
            // Kept so the completion callback can hand the scan on once the commit finishes.
            mPendingScanData = scanData;
            ExecuteCommit();
        }

        protected override void ExitCallbackInvoke(Action<string> callback, string sigString)
        {
            if (mInfo.ServiceInterface != null)
            {
                SeatAccessRequestor.SeatSessionComplete(mInfo, sigString);
            }
            // Null when the session ended without another employee's scan.
            mSessionCompleteCallback?.Invoke(mPendingScanData);
        }
    }
}
