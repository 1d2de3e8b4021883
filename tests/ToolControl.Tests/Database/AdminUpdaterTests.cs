using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Transactions;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Database
{
    /// <summary>
    /// The admin update managers run as 003's AbstractGuiUpdater runs them (Validate, then ManageUpdate and LogChanges in a
    /// TransactionScope, the logs written) on an admin client database TableCreation made (location 1, superuser employee 1)
    /// </summary>
    public class AdminUpdaterTests : IDisposable
    {
        private static readonly DateTime Time = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        private readonly string mFile = Path.Combine(Path.GetTempPath(), $"tc-{Guid.NewGuid():N}.db");
        private readonly DbConnectionStringBuilder mConnectionString;

        public AdminUpdaterTests()
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(mFile);
            ((System.Data.SQLite.SQLiteConnectionStringBuilder)mConnectionString).SyncMode = System.Data.SQLite.SynchronizationModes.Off;
            Create(TableCreation.DatabaseTargets.Admin, true);
        }

        /// <summary>
        /// The tables of a database kind; a service database on SQLite gets no defaults (its ids come from SQL Server identities)
        /// </summary>
        private void Create(TableCreation.DatabaseTargets target, bool defaults)
        {
            using (var connection = Open())
            {
                var tables = new TableCreation(connection, target);
                tables.DropAllTables();
                tables.CreateDatabaseTablesFromScratch();
                if (defaults)
                {
                    tables.DefaultTableInitialization();
                }
            }
        }

        public void Dispose()
        {
            File.Delete(mFile);
        }

        private DbConnection Open()
        {
            var connection = DalFactory.GetDbConnection(mConnectionString);
            connection.Open();
            return connection;
        }

        private List<ValidationError> Validate(IDbUpdateManager updater)
        {
            using (var connection = Open())
            {
                return updater.Validate(new LogInfo(connection, 1, Time));
            }
        }

        private List<WcfEventLog> Run(IDbUpdateManager updater)
        {
            var errors = Validate(updater);
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(updater.ConditionLocation, errors);
            }
            using (var scope = new TransactionScope())
            using (var connection = Open())
            {
                var logInfo = new LogInfo(connection, 1, Time);
                updater.ManageUpdate(logInfo);
                var logs = updater.LogChanges(logInfo);
                new EventLogDb(connection, false).AddEventLogs(logs);
                scope.Complete();
                return logs;
            }
        }

        private object Scalar(string sql)
        {
            using (var connection = Open())
            {
                var value = DalFactory.GetDbCommand(sql, connection).ExecuteScalar();
                return value is int i ? (long)i : value;
            }
        }

        private string Logged(List<WcfEventLog> logs)
        {
            return string.Join(" | ", logs.Select(l => $"{l.ActionID} {l.Data}".Trim()));
        }

        private static WcfCustomText Text(string text)
        {
            return new WcfCustomText { Texts = new Dictionary<string, string> { { "en", text } } };
        }

        [Fact]
        public void GroupAddedWithMembersThenDeactivatedLosesMembersAndNotifications()
        {
            var group = new WcfGroup { Id = 3, Name = "Night crew", HomeLocationId = 1 };
            var added = Run(new GroupUpdater(new WcfGroupUpdate { Group = group, Employees = new List<int> { 1 }, LocationProfiles = new List<WcfProfileRelation>() }, false));
            Assert.Equal("GroupAdded Night crew", Logged(added));
            Assert.Equal(3L, Scalar("SELECT GroupId FROM Employees_Groups WHERE EmployeeId = 1"));
            Run(new NotificationUpdater(new WcfNotificationUpdate { SourceLocationId = 1, DestGroupId = 3, EmailAlerts = true, EmailEvents = new ToolStatuses[0], TextEvents = new ToolStatuses[0] }));

            group.Deactivated = true;
            var deactivated = Run(new GroupUpdater(new WcfGroupUpdate { Group = group }, false));
            Assert.Equal("GroupDeactivated", Logged(deactivated));
            Assert.Equal("1/0/0", Scalar("SELECT Deactivated || '/' || (SELECT COUNT(*) FROM Employees_Groups) || '/' || (SELECT COUNT(*) FROM Notifications) FROM Groups WHERE ID = 3"));
        }

        [Fact]
        public void CertificationUnitAndMaintenanceTypeAddedChangedDeleted()
        {
            var certification = new WcfCertification { Id = 4, CustomText = Text("Crane") };
            var unit = new WcfUnit { Id = 5, CustomText = Text("Litre") };
            var maintenanceType = new WcfMaintenanceType { Id = 6, CustomText = Text("Calibration") };
            var added = Run(new CertificationUpdater(certification)).Concat(Run(new UnitUpdater(unit))).Concat(Run(new MaintenanceTypeUpdater(maintenanceType))).ToList();
            Assert.Equal("DataAdded Crane | DataAdded Litre | DataAdded Calibration", Logged(added));
            Assert.Equal("Crane/Litre/Calibration", Scalar(@"SELECT (SELECT t.en FROM Certifications x JOIN CustomText t ON t.ID = x.CustomTextID WHERE x.ID = 4) || '/' ||
                (SELECT t.en FROM Units x JOIN CustomText t ON t.ID = x.CustomTextID WHERE x.ID = 5) || '/' ||
                (SELECT t.en FROM MaintenanceTypes x JOIN CustomText t ON t.ID = x.CustomTextID WHERE x.ID = 6)"));

            unit.AllowDecimals = true;
            unit.CustomText = Text("Litres");
            Assert.Equal("DataChanged AllowDecimals: False -> True | DataChanged Name: Litre -> Litres", Logged(Run(new UnitUpdater(unit))));
            Assert.Throws<ArgumentException>(() => Run(new CertificationUpdater(new WcfCertification { Id = 4, CustomText = Text("Forklift") })));

            Run(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = new WcfEmployee { Id = 1, LastName = "SuperUser", UserName = "superuser", Badge = "14231142", HomeLocationId = 1 }, Certifications = new List<int> { 4 } }, false));
            certification.Delete = true;
            Assert.Equal("DataDeleted Crane", Logged(Run(new CertificationUpdater(certification))));
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM Certifications) + (SELECT COUNT(*) FROM EmployeeCertifications) + (SELECT COUNT(*) FROM CustomText WHERE en = 'Crane')"));
        }

        [Fact]
        public void ShiftDeletedTakesEmployeesOffIt()
        {
            var shift = new WcfShift { Id = 2, Name = "Early", StartTime = 360, EndTime = 840, DayCode = 62 };
            Assert.Equal("DataAdded Early", Logged(Run(new ShiftUpdater(shift))));
            Run(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = new WcfEmployee { Id = 8, LastName = "Lee", HomeLocationId = 1, ShiftId = 2 } }, false));

            shift.Delete = true;
            Assert.Equal("DataDeleted Early", Logged(Run(new ShiftUpdater(shift))));
            Assert.Equal("0/", Scalar("SELECT (SELECT COUNT(*) FROM Shifts) || '/' || COALESCE(ShiftID, '') FROM Employees WHERE ID = 8"));
        }

        [Fact]
        public void StatusTypeRecolouredAndRenamed()
        {
            WcfStatusType status;
            using (var connection = Open())
            {
                status = new ToolControl.Database.Getters.WcfStatusTypeGetter(connection).GetByPrimaryKey((int)ToolStatuses.NeedsVerification);
            }
            var was = $"{status.Background} -> #123456 | DataChanged Name: {status.DisplayName}";
            status.Background = "#123456";
            status.NameText = Text("Check me");
            Assert.Equal($"DataChanged Background: {was} -> Check me", Logged(Run(new StatusTypeUpdater(status))));
            Assert.Equal("#123456/Check me", Scalar($"SELECT s.Background || '/' || t.en FROM StatusTypes s JOIN CustomText t ON t.ID = s.NameTextID WHERE s.ID = {(int)ToolStatuses.NeedsVerification}"));
        }

        [Fact]
        public void UserDefinedFieldAddsItsColumnAndDropsItOnDelete()
        {
            var field = new WcfUserDefinedField { ID = 9, TargetTable = UserDefinedFieldTargets.Tool, DataType = UserDefinedFieldDataTypes.Number, NameText = Text("Weight") };
            Assert.Equal("DataAdded Weight", Logged(Run(new UserDefinedFieldUpdater(field))));
            Assert.Equal("float", Scalar("SELECT type FROM pragma_table_info('Tools') WHERE name = 'UDF9'"));

            field.NameText = Text("Mass");
            Assert.Equal("DataChanged Name: Weight -> Mass", Logged(Run(new UserDefinedFieldUpdater(field))));
            field.Delete = true;
            Assert.Equal("DataDeleted Mass", Logged(Run(new UserDefinedFieldUpdater(field))));
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM pragma_table_info('Tools') WHERE name = 'UDF9') + (SELECT COUNT(*) FROM UserDefinedFields)"));
        }

        [Fact]
        public void CustomizationIsTheDefaultOfItsEmployeesAndLocationsUntilDeleted()
        {
            var customization = new WcfCustomization { ID = 12, CustomizationType = CustomizationTypes.AdminDashboard, Name = "Mine", OwnerId = 1, SerializedData = "<layout/>" };
            var update = new WcfCustomizationUpdate { Customization = customization, EmployeeIds = new List<int> { 1 }, LocationIds = new List<int> { 1 } };
            Assert.Equal("DataAdded Mine", Logged(Run(new CustomizationUpdater(update))));
            Assert.Equal("12/12", Scalar("SELECT (SELECT CustomizationID FROM EmployeeDefaultCustomizations WHERE EmployeeID = 1) || '/' || (SELECT CustomizationID FROM LocationDefaultCustomizations WHERE LocationID = 1)"));

            customization.SerializedData = "<layout2/>";
            Assert.Equal("DataChanged SerializedData", Logged(Run(new CustomizationUpdater(update))));
            update.Delete = true;
            Assert.Equal("DataDeleted Mine", Logged(Run(new CustomizationUpdater(update))));
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM Customizations) + (SELECT COUNT(*) FROM EmployeeDefaultCustomizations) + (SELECT COUNT(*) FROM LocationDefaultCustomizations)"));
        }

        [Fact]
        public void NotificationAddedChangedDeleted()
        {
            var notification = new WcfNotificationUpdate { SourceLocationId = 1, DestEmployeeId = 1, EmailAllStatuses = true, TextEvents = new[] { ToolStatuses.Overdue }, EmailEvents = new ToolStatuses[0] };
            var added = Run(new NotificationUpdater(notification));
            Assert.Equal(new[] { LogActions.NotificationEmailAdded, LogActions.NotificationTextAdded }, added.Select(l => l.ActionID));
            Assert.Equal("1/0/1", Scalar("SELECT SUM(SendEmail) || '/' || SUM(Alerts) || '/' || SUM(StatusID IS NOT NULL) FROM Notifications"));

            notification.EmailAllStatuses = false;
            notification.EmailAlerts = true;
            var changed = Run(new NotificationUpdater(notification));
            Assert.Equal(new[] { LogActions.NotificationEmailDeleted, LogActions.NotificationEmailAdded }, changed.Select(l => l.ActionID));
            notification.Delete = true;
            Run(new NotificationUpdater(notification));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM Notifications"));
            Assert.Equal(6L, Scalar("SELECT COUNT(*) FROM EventLog WHERE DataType = " + (int)EventLogDataTypes.Notifications + " AND AffectedEmployeeID = 1"));
        }

        [Fact]
        public void ReportScheduledThenDeletedWithItsSchedule()
        {
            var report = new WcfReport(1000, "Overdue tools", "Tools past due", ReportTypes.ToolsIssued, null, "<report/>", false);
            Assert.Equal("DataAdded Overdue tools", Logged(Run(new ReportUpdater(report))));
            var schedule = new WcfScheduledReport { Id = 3, LocationId = 1, Description = "Monday overdue", ReportCustomId = 1000, DestEmployeeId = 1,
                DateTimeFormat = "yyyy-MM-dd", TimeZoneId = "UTC", TimeOfDayMinutes = 420, DayOfWeek = 2 };
            var scheduled = Run(new ScheduledReportUpdater(schedule));
            Assert.Equal("DataAdded Monday overdue", Logged(scheduled));
            Assert.Equal(1, scheduled.Single().ParentSourceID);

            report.Delete = true;
            Assert.Equal("DataDeleted Overdue tools", Logged(Run(new ReportUpdater(report))));
            Assert.Equal(0L, Scalar("SELECT (SELECT COUNT(*) FROM Reports) + (SELECT COUNT(*) FROM ScheduledReports)"));
        }

        [Fact]
        public void ProfileAddedChangedAndGrantingAnother()
        {
            var profile = new WcfProfile { Id = 5, Name = "Crib attendant", Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, true) } };
            Assert.Equal("ProfileAdded Crib attendant", Logged(Run(new ProfileUpdater(profile))));
            Run(new ProfileUpdater(new WcfProfile { Id = 6, Name = "Viewer" }));
            profile.Permissions = new[] { new WcfPermission(Permissions.EmployeeInfoView, false) };
            Assert.Equal($"ProfileChanged {Permissions.EmployeeInfoView}: True -> False", Logged(Run(new ProfileUpdater(profile))));

            var granting = new WcfProfilesGrantingUpdate { ProfileId = 5, ProfilesGranted = new[] { new WcfProfileGranting { GrantingProfileId = 5, TargetProfileId = 6 } } };
            var granted = Run(new ProfilesGrantingUpdater(granting));
            Assert.Equal((LogActions.ProfileGrantingAdded, 5, 6), (granted.Single().ActionID, granted.Single().DataIdWas, granted.Single().DataIdIs));
            Assert.Equal(6L, Scalar("SELECT TargetProfileId FROM ProfilesGranting WHERE GrantingProfileId = 5"));
        }

        [Fact]
        public void ServiceParametersWrittenAndLoginEmployeeRenamed()
        {
            var parameters = new WcfServiceParameters
            {
                AuthenticationParams = new AuthenticationParameters { Mode = AuthenticationMode.Password, EmployeeId = 1, EmployeeUserName = "admin" },
                SmtpParams = new SmtpParameters { Server = "mail.example.com", Port = 25 },
                DeviceBanner = "Welcome",
            };
            var logs = Run(new ServiceParameterUpdater(parameters, null, false));
            Assert.Equal("ServiceParametersChanged EmployeeId: - -> 1 | ServiceParametersChanged Server: - -> mail.example.com | ServiceParametersChanged Port: 0 -> 25 | " +
                "ServiceParametersChanged DeviceBanner: - -> Welcome", Logged(logs));
            Assert.Equal("admin/mail.example.com/25", Scalar(@"SELECT (SELECT UserName FROM Employees WHERE ID = 1) || '/' ||
                (SELECT ValueText FROM Parameters WHERE Name = 'SmtpServer') || '/' || (SELECT ValueLong FROM Parameters WHERE Name = 'SmtpPort')"));
        }

        [Fact]
        public void WorkOrderWhiteListReplacedAndLoggedForTheEmployeeAndTimeGiven()
        {
            Run(new WorkOrderWhiteListUpdater(new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-1", "WO-2" } }));
            var logs = Run(new WorkOrderWhiteListUpdater(new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-3" } }));
            Assert.Equal("WO-3", Scalar("SELECT group_concat(Name) FROM WorkOrderWhiteList"));
            Assert.Equal((LogActions.WorkOrderWhiteListUpdated, 1, Time), (logs.Single().ActionID, logs.Single().EmployeeID, logs.Single().EventTime));
        }

        [Fact]
        public void SessionReportedTwiceIsKeptOnceOnTheService()
        {
            Create(TableCreation.DatabaseTargets.Service, false);
            Scalar("INSERT INTO Locations (ID, Deactivated, Name, LocationType) VALUES (1, 0, 'Top Level', 1)");
            var session = new WcfSession(1, 17, "TB000042", "20240501080000");
            Assert.Empty(Run(new SessionUpdater(session)).Concat(Run(new SessionUpdater(session))));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Sessions WHERE LocationID = 1 AND SessionID = 17 AND SerialNumber = 'TB000042'"));
        }

        [Fact]
        public void LocalFileServerDeletedIsTakenOffTheConfigsAndAContactSet()
        {
            var server = new WcfLocalFileServer { Id = 2, ServerPath = "/srv/toolcontrol", Notes = "archive" };
            Assert.Equal("DataAdded /srv/toolcontrol", Logged(Run(new LocalFileServerUpdater(server, false))));
            using (var connection = Open())
            {
                DalFactory.GetDbCommand("UPDATE Configs SET LocalFileServerId = 2 WHERE LocationID = 1", connection).ExecuteNonQuery();
            }

            server.Delete = true;
            Assert.Equal("DataDeleted /srv/toolcontrol", Logged(Run(new LocalFileServerUpdater(server, false))));
            Assert.Empty(Run(new LocationContactUpdater(new WcfIdRelation { Id1 = 1, Id2 = 1 })));
            Assert.Equal("0//1", Scalar(@"SELECT (SELECT COUNT(*) FROM LocalFileServers) || '/' || COALESCE(LocalFileServerId, '') || '/' ||
                (SELECT EmployeeID FROM LocationsContacts WHERE LocationID = 1) FROM Configs WHERE LocationID = 1"));
        }

        [Fact]
        public void FileTransferRequestQueuedOnADevice()
        {
            Create(TableCreation.DatabaseTargets.Device, false);
            var updater = new FileTransferRequestUpdater(new WcfFileTransferRequest { Type = FileTypes.HOST_LOG, FileName = "host.log", DownloadFromService = true, StartTime = Time, EndTime = Time });
            Assert.Empty(Run(updater));
            Assert.Equal("host.log/1", Scalar("SELECT FileName || '/' || DownloadFromService FROM FileTransferRequests"));
            Assert.Equal(FileTypes.HOST_LOG, updater.ProcessedUpdates.Single().Type);
        }

        [Fact]
        public void EventLogsAreWrittenAsGivenAndEachNeedsAParentLocation()
        {
            var log = EmployeeLogBuilder.Changed(Time, 1, 1, 1, "Title: - -> Boss");
            Run(new EventLogUpdater(log));
            Assert.Equal("Title: - -> Boss", Scalar("SELECT Data FROM EventLog WHERE AffectedEmployeeID = 1"));

            log.ParentAffEmpID = null;
            Assert.Equal(FieldTypes.ParentId, Validate(new EventLogUpdater(log)).Single().Field);
        }

        [Fact]
        public void EmployeeAddedBadgeAndPinChangedThenDeactivated()
        {
            var employee = new WcfEmployee { Id = 7, LastName = "Smith", FirstName = "Ann", Badge = "1001", HomeLocationId = 1 };
            var added = Run(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = employee, Groups = new List<int>() }, false));
            Assert.Equal("EmployeeAdded", Logged(added));
            Assert.Equal(7L, Scalar("SELECT EmployeeId FROM Badges WHERE Badge = '1001'"));

            employee.Badge = "1002";
            var pin = new WcfEmployeePin { Hash = "h", Salt = "s" };
            var changed = Run(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = employee, EmployeePin = pin }, false));
            Assert.Equal("EmployeeChanged Badge: 1001 -> 1002", Logged(changed));
            Assert.Equal("1002/h", Scalar("SELECT b.Badge || '/' || p.Hash FROM Badges b JOIN EmployeePins p ON p.EmployeeId = b.EmployeeId WHERE b.EmployeeId = 7"));

            var deactivated = Run(new EmployeeUpdater(new WcfEmployeeUpdate { Employee = new WcfEmployee { Id = 7, LastName = "Smith", HomeLocationId = 1, Deactivated = true } }, false));
            Assert.Equal("EmployeeDeactivated", Logged(deactivated));
            Assert.Equal("1/0/0", Scalar("SELECT Deactivated || '/' || (SELECT COUNT(*) FROM Badges WHERE EmployeeId = 7) || '/' || (SELECT COUNT(*) FROM EmployeePins) FROM Employees WHERE ID = 7"));
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM EventLog WHERE AffectedEmployeeID = 7 AND EmployeeID = 1"));
        }

        [Fact]
        public void CertificationNamedLikeAnotherIsRefused()
        {
            Run(new CertificationUpdater(new WcfCertification { Id = 4, CustomText = Text("Crane") }));
            var error = Validate(new CertificationUpdater(new WcfCertification { Id = 5, CustomText = Text("Crane") })).Single();
            Assert.Equal((ValidationErrorTypes.NotUnique, FieldTypes.Name, 4), (error.Type, error.Field, error.UniqueOwnerId));
        }

        [Fact]
        public void GroupAtAnUnknownLocationIsRefused()
        {
            var error = Validate(new GroupUpdater(new WcfGroupUpdate { Group = new WcfGroup { Id = 3, Name = "Nowhere", HomeLocationId = 99 } }, false)).Single();
            Assert.Equal((ValidationErrorTypes.ExpectedRecordNotFound, FieldTypes.HomeLocation), (error.Type, error.Field));
        }

        [Fact]
        public void UserDefinedFieldKeepsTheTypeOfItsColumn()
        {
            var field = new WcfUserDefinedField { ID = 9, TargetTable = UserDefinedFieldTargets.MasterTool, DataType = UserDefinedFieldDataTypes.Date, NameText = Text("Bought") };
            Run(new UserDefinedFieldUpdater(field));
            field.DataType = UserDefinedFieldDataTypes.Text;
            var error = Validate(new UserDefinedFieldUpdater(field)).Single();
            Assert.Equal((ValidationErrorTypes.BusinessRule, FieldTypes.DataType), (error.Type, error.Field));
        }

        [Fact]
        public void WorkOrderListedTwiceIsRefused()
        {
            var error = Validate(new WorkOrderWhiteListUpdater(new WcfWorkOrderWhiteListUpdate { WhiteList = new List<string> { "WO-1", "wo-1" } })).Single();
            Assert.Equal((ValidationErrorTypes.NotUnique, FieldTypes.WorkOrder, 1), (error.Type, error.Field, error.ItemId));
        }
    }
}
