/*
 * Admin-screen view model for one camera diagnostics button, one service logs button and three
 * diagnostic report buttons. The constructor opens one database connection and makes every
 * permission check through it. It keeps each result as a captured bool, so a command's CanExecute
 * reflects permissions at construction and is never rechecked. The report commands share
 * CreateReportCommand. It checks the report type's required permission at the current location, or
 * at an override location. When run, it builds the report and shows it in a report display
 * overlay. GetUpdate hands its callback null, so this screen yields no update to save.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlGUI.Diagnostics;
using ToolControlReports;
using ToolControlReports.Reports;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.AdminClient
{
    public class DiagnosticsVM : AbstractMainEditorVM
    {
        /// <summary>
        /// Each label joins two localized strings with ": " and is built once per instance.
        /// </summary>
        public string CameraDiagnosticsButtonText { get; } = GUIStrings.Diagnostics + ": " + GUIStrings.Camera;
        public string PendingUpdatesReportButtonText { get; } = GUIStrings.Report + ": " + EnumStrings.ReportTypes_PendingUpdate;
        public string NotificationsDiagnosticsReportButtonText { get; } = GUIStrings.Report + ": " + EnumStrings.ReportTypes_NotificationDiagnostics;
        public string ReportsDiagnosticsReportButtonText { get; } = GUIStrings.Report + ": " + EnumStrings.ReportTypes_ReportsDiagnostics;

        public DiagnosticsVM(IDisplayManagerInfo info)
            : base(info, 0, true)
        {
            // Declared outside the using block so the command lambda captures a plain bool and
            // never needs the connection after it is disposed.
            bool serviceLogsCommandCanExecute;
            using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                // The connection must be open before LocationTreeDb queries it. The report
                // creators are called inside this block because they use locTreeDb.
                conn.Open();
                var locTreeDb = new LocationTreeDb(conn);

                // Service logs permission is checked at the root location, not the current
                // location.
                serviceLogsCommandCanExecute = locTreeDb.PermissionCheck(info.CurrentEmployee.Id, EventLog.EventLog.ROOT_LOCATION_ID, Permissions.ViewServiceLogs);
                PendingUpdatesReportCommand = PendingUpdatesReportCommandCreator(locTreeDb);
                NotificationsDiagnosticsReportCommand = NotificationsDiagnosticsCommandCreator(locTreeDb);
                ReportsDiagnosticsReportCommand = ReportsDiagnosticsReportCommandCreator(locTreeDb);
            }

            ServiceLogsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DiagnosticsVM, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => serviceLogsCommandCanExecute,
                ExecuteDelegate = (x) => ServiceLogsCommandExecute()
            };

            CameraDiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CameraDiagnosticsCommand, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => CameraDiagnosticsCommandExecute()
            };
        }

        #region Service Logs

        public ICommand ServiceLogsCommand { get; }

        private void ServiceLogsCommandExecute()
        {
            new DiagnosticsOverlayVM(Info).Launch();
        }
        #endregion

        #region Launch Camera Diagnostics

        public ICommand CameraDiagnosticsCommand { get; }

        private void CameraDiagnosticsCommandExecute()
        {
            new WebCameraDiagnosticsVM(Info, null, null, false, true).Launch();
        }
        #endregion

        #region Launch Pending Updates Report

        public ICommand PendingUpdatesReportCommand { get; }

        private ICommand PendingUpdatesReportCommandCreator(LocationTreeDb locTreeDb)
        {
            // The lambda reads Info.CurrentLocation.Id when the button is pressed. The permission
            // check used the location that was current at construction.
            return CreateReportCommand(locTreeDb, ReportTypes.PendingUpdateReport, ConditionLocations.PendingUpdatesReportCommand,
                () => PendingUpdateReport.CreateServiceDiagnosticReport(Info.DbConnectionString, Info.CurrentLocation.Id));
        }
        #endregion

        #region Launch Notifications Diagnostics Report

        public ICommand NotificationsDiagnosticsReportCommand { get; }

        private ICommand NotificationsDiagnosticsCommandCreator(LocationTreeDb locTreeDb)
        {
            return CreateReportCommand(locTreeDb, ReportTypes.NotificationDiagnosticReport, ConditionLocations.NotificationDiagnosticsReportCommand,
                () => NotificationsDiagnosticReport.CreateDiagnosticReport(Info.DbConnectionString, Info.CurrentLocation.Id));
        }
        #endregion

        #region Launch Reports Diagnostics Report

        public ICommand ReportsDiagnosticsReportCommand { get; }

        private ICommand ReportsDiagnosticsReportCommandCreator(LocationTreeDb locTreeDb)
        {
            // Passes the root location as override, so permission is checked at the root. This
            // report takes only the connection string.
            return CreateReportCommand(locTreeDb, ReportTypes.ReportsDiagnosticReport, ConditionLocations.ReportsDiagnosticsReportCommand,
                () => ReportsDiagnosticReports.CreateDiagnosticReport(Info.DbConnectionString), EventLog.EventLog.ROOT_LOCATION_ID);
        }

        /// <summary>
        /// Example: with locationIdOverride null, the check uses Info.CurrentLocation.Id. With the
        /// root id passed, it uses the root id whatever the current location is. The report itself
        /// is built by reportGetter each time the command runs, not here.
        /// </summary>
        private ICommand CreateReportCommand(LocationTreeDb locTreeDb, ReportTypes reportType, ConditionLocations location, Func<AbstractReport> reportGetter, int? locationIdOverride = null)
        {
            var canExecute = locTreeDb.PermissionCheck(Info.CurrentEmployee.Id, locationIdOverride ?? Info.CurrentLocation.Id, reportType.GetRequiredPermission());

            return new AdvancedCommand(Info.ErrorHandlerFactory, location, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => canExecute,
                ExecuteDelegate = (x) => LaunchReport(reportGetter())
            };
        }

        private void LaunchReport(AbstractReport currentReport)
        {
            var displayVM = new GenericReportDisplayVM(Info, currentReport);
            // The overlay is titled with the report's name and opened with help file key 0 and
            // isComplete set.
            new StandardOverlayVM(Info, currentReport.Name, displayVM, false, helpfileKeyToUse: 0, isComplete:true).Launch();
        }

        #endregion

        protected override int GetLocationIdForNewSelection(ToolControlSystem.Interfaces.IScreenObject newSelection)
        {
            throw new NotImplementedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotImplementedException();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Null means there are no pending changes for the caller to apply.
            callback(null);
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotImplementedException();
        }
    }
}
