/*
 * Runs the schema scripts over one connection and seeds the first rows for a chosen database
 * target. The constructor stores the connection and turns the DatabaseTargets value into three
 * flags, which the script getters and every step here read. A full device rebuild runs
 * DropAllTables, CreateDatabaseTablesFromScratch, DefaultTableInitialization and then DeviceSetup,
 * and each step relies on the tables or rows left by the one before. Tables are created with
 * referenced tables first and dropped with referencing tables first, so foreign keys are satisfied
 * at every step.
 */
using System;
using System.Text;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControl.Database.TableFillers;
using ToolControl.Database.Update;
using EventLog = ToolControlSystem.EventLog;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControl.Database
{
    public partial class TableCreation
    {
        /// <summary>
        /// Every script, filler and Db helper here uses this connection. Nothing in this class
        /// opens or closes it, so callers must pass it in ready to run commands.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Set once in the constructor. It picks identity columns and optional constraints in the
        /// scripts, and decides which service-only tables and rows are created.
        /// </summary>
        private readonly bool mIsServiceDb;
        /// <summary>
        /// True only when the target is exactly Device. A combined value such as All or SQLite
        /// leaves it false.
        /// </summary>
        private readonly bool mIsDeviceDb;
        /// <summary>
        /// Read only by PocketsTableCreateScript, to leave out the ROIs foreign key.
        /// </summary>
        private readonly bool mIsAdminDb;

        /// <summary>
        /// The device and admin flags test equality, not bits. So SQLite (6) and All (7) set
        /// neither of them. The service flag comes from
        /// DatabaseTargetsExtensionMethods.IsServiceDb, so how a combined value is treated there is
        /// decided by that method.
        /// </summary>
        public TableCreation(DbConnection dbConnection, DatabaseTargets target)
        {
            mDbConnection = dbConnection;
            mIsServiceDb = DatabaseTargetsExtensionMethods.IsServiceDb(target);
            mIsDeviceDb = target == DatabaseTargets.Device;
            mIsAdminDb = target == DatabaseTargets.Admin;
        }

        /// <summary>
        /// Marked Flags so values can be combined. All equals 1 | 2 | 4, and SQLite equals 2 | 4,
        /// the Admin and Device bits together.
        /// </summary>
        [Flags]
        public enum DatabaseTargets : int
        {
            Service = 1,
            Admin = 2,
            Device = 4,
            All = 7,
            SQLite = 6,
        }

        /// <summary>
        /// Rebuilds a device database from nothing, and the order matters. Dropping first keeps
        /// CREATE TABLE from failing on a name that already exists. Default initialization needs
        /// the new tables, and DeviceSetup needs the root location it inserts. If the target is not
        /// Device, DeviceSetup throws only after the first three steps have already changed the
        /// database.
        /// </summary>
        public void NewDeviceTableSetup(string serialNumber)
        {
            // Delete all data
            DropAllTables();
            // Create database tables
            CreateDatabaseTablesFromScratch();
            // Do any required default initialization
            DefaultTableInitialization(true);
            // Set up the device-specific tables
            DeviceSetup(serialNumber);
        }

        /// <summary>
        /// Standardized way to set up all database tables
        /// </summary>
        public void CreateDatabaseTablesFromScratch()
        {
            Log.Write("Creating database tables");

            // Tables without foreign table dependencies
            ExecuteSqlString(CustomTextTableCreateScript);
            ExecuteSqlString(LocalFileServersTableCreateScript);
            ExecuteSqlString(LocationGenericsTableCreateScript);
            ExecuteSqlString(LocationTemplatesTableCreateScript);
            ExecuteSqlString(ParametersTableCreateScript);
            ExecuteSqlString(ProfilesTableCreateScript);
            ExecuteSqlString(ProfilesGrantingTableCreateScript);
            ExecuteSqlString(WorkOrderWhiteListTableCreateScript);

            // The actions table is filled as soon as it exists. TrackingBags has to exist before
            // TagsTableCreateScript adds its foreign key on service databases.
            if (mIsServiceDb)
            {
                ExecuteSqlString(EventLogActionsTableCreateScript);
                ToolControl.Database.TableFillers.EventLogActionsTableFiller.FillInEventLogActions(mDbConnection);
                ExecuteSqlString(TrackingBagTableCreateScript);
            }

            // Need profiles table and local file servers before fillers, but after its table
            ToolControl.Database.TableFillers.ProfilesTableFiller.FillProfilesTableWithMissingTasks(mDbConnection, mIsServiceDb, null);

            // Tables with 1-level foreign table dependencies (foreign tables from first group)
            ExecuteSqlString(ROIsTableCreateScript);
            ExecuteSqlString(ShiftsTableCreateScript);
            ExecuteSqlString(MaintenanceTypesTableCreateScript);
            ExecuteSqlString(StatusTypesTableCreateScript);
            ExecuteSqlString(CertificationsTableCreateScript);
            ExecuteSqlString(UnitsTableCreateScript);
            ExecuteSqlString(VerificationsTableCreateScript);
            ExecuteSqlString(UserDefinedFieldsTableCreateScript);
            // Locations follows LocationTemplates, and Configs follows both Locations and
            // LocalFileServers, to satisfy their foreign keys.
            ExecuteSqlString(LocationsTableCreateScript);
            ExecuteSqlString(ConfigsTableCreateScript);
            ExecuteSqlString(GroupsTableCreateScript);
            ExecuteSqlString(BatteriesTableCreateScript);

            // Tables with 2-level foreign table dependencies
            ExecuteSqlString(LocationsClosureTableCreateScript);
            ExecuteSqlString(LocationsFavoritesTableCreateScript);
            // MasterTools needs Units and Verifications from the previous group. MasterToolsData,
            // MasterToolsParentChild, DefaultTools and MasterMaintenance all reference
            // MasterTools, so they come after it.
            ExecuteSqlString(MasterToolsTableCreateScript);
            ExecuteSqlString(MasterToolsDataTableCreateScript);
            ExecuteSqlString(MasterToolsParentChildCreateScript);
            ExecuteSqlString(DefaultToolsTableCreateScript);
            ExecuteSqlString(MasterMaintenanceTableCreateScript);
            // Employees needs Shifts and Locations. Badges and EmployeePins then reference
            // Employees.
            ExecuteSqlString(EmployeesTableCreateScript);
            ExecuteSqlString(BadgesTableCreateScript);
            ExecuteSqlString(EmployeePinsTableCreateScript);
            // Pockets references MasterTools, and ROIs on non-admin targets. Pallets references
            // Pockets.
            ExecuteSqlString(PocketsTableCreateScript);
            ExecuteSqlString(PalletsTableCreateScript);

            // Tables with 3-level foreign table dependencies
            ExecuteSqlString(ToolsTableCreateScript);
            ExecuteSqlString(ToolsParentChildCreateScript);
            ExecuteSqlString(DevicesTableCreateScript);
            ExecuteSqlString(EmployeeCertificationsTableCreateScript);
            ExecuteSqlString(Groups_Locations_ProfilesTableCreateScript);
            ExecuteSqlString(Employees_Locations_ProfilesTableCreateScript);
            ExecuteSqlString(IssuedToolsTableCreateScript);
            ExecuteSqlString(LocationsContactsTableCreateScript);
            ExecuteSqlString(Employees_GroupsTableCreateScript);
            ExecuteSqlString(LocationTemplates_GenericsTableCreateScript);
            // Tags comes after Tools, MasterTools and Locations, and on service databases after
            // TrackingBags as well.
            ExecuteSqlString(TagsTableCreateScript);
            ExecuteSqlString(ToolStatusTableCreateScript);
            ExecuteSqlString(MasterTools_CertificationsTableCreateScript);
            ExecuteSqlString(NotificationsTableCreateScript);
            ExecuteSqlString(ToolMaintenanceTableCreateScript);
            ExecuteSqlString(PendingUpdatesTableCreateScript);
            ExecuteSqlString(UserDomainsTableCreateScript);
            ExecuteSqlString(ReportsTableCreateScript);
            // ScheduledReports references Reports, which is created on the line before.
            ExecuteSqlString(ScheduledReportsTableCreateScript);

            // LegacyTools needs Tools, the access and token tables need Employees, DeviceTokens
            // needs Devices, and Sessions needs Locations.
            if (mIsServiceDb)
            {
                ExecuteSqlString(LegacyToolsTableCreateScript);
                ExecuteSqlString(EmployeeAccessTableCreateScript);
                ExecuteSqlString(EmployeeTokensTableCreateScript);
                ExecuteSqlString(DeviceTokensTableCreateScript);
                ExecuteSqlString(SessionsTableCreateScript);
            }
            // PocketSignatures references Pockets, which was created earlier for every target.
            if (mIsDeviceDb)
            {
                ExecuteSqlString(FileTransferRequestsTableCreateScript);
                ExecuteSqlString(PocketSignaturesTableCreateScript);
                ExecuteSqlString(DrawerDataTableCreateScript);
            }

            // EventLog references Tools, ROIs, Locations, LocationGenerics, Employees and Groups,
            // so it comes after all of them.
            ExecuteSqlString(EventLogTableCreateScript);

            ExecuteSqlString(AuditTypesTableCreateScript);
            ExecuteSqlString(AuditTypes_LocationsTableCreateScript);
            ExecuteSqlString(AuditTypes_StatusTypesTableCreateScript);
            ExecuteSqlString(AuditTypes_MaintenanceTypesTableCreateScript);

            ExecuteSqlString(ToolQuantityMonitorsTableCreateScript);

            // PersonalTools must come before ToolsInProcess, which references it as well as
            // TrackingBags.
            if (mIsServiceDb)
            {
                ExecuteSqlString(PersonalToolsTableCreateScript);
                ExecuteSqlString(ToolsInProcessTableCreateScript);
                ExecuteSqlString(ToolProcessHistoryTableCreateScript);
            }
           
            // Customizations comes before the two default tables that reference it.
            ExecuteSqlString(CompartmentsTableCreateScript);
            ExecuteSqlString(CustomizationsTableCreateScript);
            ExecuteSqlString(EmployeeDefaultCustomizationsTableCreateScript);
            ExecuteSqlString(LocationDefaultCustomizationsTableCreateScript);

            Log.Write("Creating database tables FINISHED");
        }

        /// <summary>
        /// Do any default initialization that was set up for the originally implemented
        /// version of the device installation, but later moved to createing the tables,
        /// to keep it standardized.
        /// </summary>
        public void DefaultTableInitialization(bool setupSuperUserForService = true)
        {
            Log.Write("Default table Initialization Starting");

            // Both branches insert the root location first, because configs, employees and the
            // super user all refer to it. Service databases also get the compatibility rows and a
            // parameter check. They get default profiles and the super user only when
            // setupSuperUserForService is true, while other targets always get the super user.
            if (mIsServiceDb)
            {
                // Insert the root location and config entries
                InsertRootLocation();

                //Insert older database versions compatible entries
                InsertBackwardsCompatibleEntries();

                new ServiceParametersDb(mDbConnection)
                    .ValidateServiceParameters();

                if (setupSuperUserForService)
                {
                    // Default profiles are set up before InsertSuperUser, which looks up the
                    // active profile named SuperUser by name.
                    ProfilesTableFiller.InitializeDefaultProfiles(mDbConnection, true, new StringBuilder());
                    InsertSuperUser(true);
                }
            }
            else
            {
                // Insert the root location and config entries
                InsertRootLocation();

                InsertSuperUser(false);
            }

            // Runs for every target after either branch. The service flag is passed through so the
            // filler can follow the target.
            StatusTypesTableFiller.CreateDefaultStatusTypes(mDbConnection, mIsServiceDb);

            Log.Write("Default table Initialization FINISHED");
        }

        /// <summary>
        /// Fill in any parameters for the device database
        /// </summary>
        public void DeviceSetup(string serialNumber)
        {
            // Guard that lets only a Device target continue. It throws before this method writes
            // any row.
            if (!mIsDeviceDb) throw new InvalidOperationException("Not a device database");

            // The device uses inventory location ID one above the root, tool ID 1 and tolerance 0.
            // The updater below is given the root as its parent location.
            WcfDevice newData = new WcfDevice()
            {
                SerialNumber = serialNumber,
                SoftwareVersion = "9.15.2.0729",
                InventoryLocationId = EventLog.EventLog.ROOT_LOCATION_ID + 1,
                ToolId = 1,
                DetectionTolerance = 0
            };

            // Reads device details from the serial number. Only BatteryConfig is used, as the
            // value of the battery test parameter.
            DeviceInfo deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber);

            var deviceUpdater = new UpdateManagers.DeviceUpdater(
                new WcfDeviceUpdate() { Device = newData, ParentLocationId = EventLog.EventLog.ROOT_LOCATION_ID }, 
                serialNumber, null);
            // The log info uses -1 as the acting employee and the current UTC time.
            deviceUpdater.ManageUpdate(new ChangeLogging.LogInfo(mDbConnection, -1, DateTime.UtcNow));

            var paramDb = new DeviceParametersDb(mDbConnection);
            // Validation runs before the three single updates. Those then set the upgrade serial
            // number, the battery test value and HasAllCameras as false.
            paramDb.ValidateDeviceParameters();

            paramDb.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.UpgradeSerialNumber,
                serialNumber);
            paramDb.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.DeviceBatteryTest,
                null, null, (int)deviceInfo.BatteryConfig);
            paramDb.UpdateSingleParameter(ToolControlSystem.Enums.ParameterNamesDevice.HasAllCameras, null, null, null, null, false);
        }

        /// <summary>
        /// Standardized way to clear out all the database tables we want cleared out.
        /// The list list all tables and the order to drop them to prevent referential integrity exceptions.
        /// </summary>
        public void DropAllTables()
        {
            // Tables that reference others are dropped before the tables they reference, because
            // the engine rejects dropping a table while a foreign key still points at it. The list
            // covers the tables of every target, and DropTable skips any table that does not
            // exist, so the same list works for service, admin and device databases.
            Log.Write("Dropping all database tables");

            // Useful log string
            StringBuilder runningLog = new StringBuilder();

            // Each name is added to runningLog before its drop, so when a drop throws, the logged
            // list ends with the table that failed.
            try
            {
                // Some tables don't have foreign table dependencies
                DropTable("WorkOrderWhiteList", runningLog);
                DropTable("DeviceTokens", runningLog);
                DropTable("UserDefinedFields", runningLog);
                DropTable("EmployeeDefaultCustomizations", runningLog);
                DropTable("LocationDefaultCustomizations", runningLog);
                DropTable("Customizations", runningLog);
                DropTable("Compartments", runningLog);
                DropTable("ToolProcessHistory", runningLog);
                DropTable("ToolsInProcess", runningLog);
                DropTable("ToolQuantityMonitors", runningLog);
                DropTable("DrawerData", runningLog);
                DropTable("EventLog", runningLog);
                DropTable("EventLogActions", runningLog);
                DropTable("ScheduledReports", runningLog);
                DropTable("AuditTypes_Locations", runningLog);
                DropTable("AuditTypes_StatusTypes", runningLog);
                DropTable("AuditTypes_MaintenanceTypes", runningLog);
                DropTable("AuditTypes", runningLog);
                DropTable("Employees_Locations_Profiles", runningLog);
                DropTable("Groups_Locations_Profiles", runningLog);
                DropTable("Employees_Groups", runningLog);
                DropTable("EmployeeCertifications", runningLog);
                DropTable("Batteries", runningLog);
                DropTable("LocationsContacts", runningLog);
                DropTable("LocationTemplates_Generics", runningLog);
                DropTable("MasterTools_Certifications", runningLog);
                DropTable("Notifications", runningLog);
                DropTable("Parameters", runningLog);
                DropTable("PendingUpdates", runningLog);
                DropTable("ProfilesGranting", runningLog);
                DropTable("ToolsParentChild", runningLog);
                DropTable("UserDomains", runningLog);
                DropTable("Profiles", runningLog);
                DropTable("IssuedTools", runningLog);
                DropTable("EmployeePins", runningLog);
                DropTable("Badges", runningLog);
                DropTable("Tags", runningLog);
                DropTable("TrackingBags", runningLog);
                DropTable("Reports", runningLog);
                DropTable("ToolStatus", runningLog);
                DropTable("ToolMaintenance", runningLog);
                DropTable("MasterMaintenance", runningLog);
                DropTable("MaintenanceTypes", runningLog);
                DropTable("Groups", runningLog);
                DropTable("EmployeeAccess", runningLog);
                DropTable("EmployeeTokens", runningLog);
                DropTable("PersonalTools", runningLog);
                DropTable("Employees", runningLog);
                DropTable("Shifts", runningLog);
                DropTable("StatusTypes", runningLog);
                DropTable("Certifications", runningLog);
                DropTable("LocationsFavorites", runningLog);
                DropTable("LocationsClosure", runningLog);
                DropTable("Devices", runningLog);
                DropTable("LegacyTools", runningLog);
                DropTable("Tools", runningLog);
                DropTable("Pallets", runningLog);
                DropTable("PocketSignatures", runningLog);
                DropTable("Pockets", runningLog);
                DropTable("FileTransferRequests", runningLog);
                DropTable("DefaultTools", runningLog);
                DropTable("MasterToolsParentChild", runningLog);
                DropTable("MasterToolsData", runningLog);
                DropTable("MasterTools", runningLog);
                DropTable("ROIs", runningLog);
                DropTable("Units", runningLog);
                DropTable("Verifications", runningLog);
                DropTable("Configs", runningLog);
                DropTable("Sessions", runningLog);

                // Tables that are roots in referential integrity and/or don't have dependencies in our scripts
                DropTable("Locations", runningLog);
                DropTable("LocationTemplates", runningLog);
                DropTable("LocationGenerics", runningLog);
                DropTable("LocalFileServers", runningLog);
                DropTable("CustomText", runningLog);
            }
            catch (Exception)
            {
                // Writes the names tried so far, then rethrows with the original stack trace.
                // Tables already dropped stay dropped.
                Log.Write(runningLog.ToString());
                throw;
            }

            Log.Write("Dropping all database tables FINISHED");
        }

        private void ExecuteSqlString(string commandText)
        {
            // Every script runs through DbModificationHelper on the stored connection. One script
            // may hold several statements, such as a table followed by its indexes.
            DbModificationHelper.ExecuteSqlString(commandText, mDbConnection);
        }

        /// <summary>
        /// Adds employee 1 at the root location, so the root location must already exist. On
        /// service databases an EmployeeUpdater then stores access data with ForcePwChange set and
        /// a SuperUser profile relation at the root, logged with employee 1 as the actor. Other
        /// targets get only the employee row.
        /// </summary>
        private void InsertSuperUser(bool isService)
        {
            var profileDb = new ProfileDb(mDbConnection, true);
            // The profile ID is looked up before anything is written, but only the service branch
            // uses it.
            int profileIdSuperUser = profileDb.GetActiveIdByName("SuperUser");

            WcfEmployee superEmployee = new WcfEmployee()
            {
                Id = 1,
                LastName = "SuperUser",
                Badge = "14231142",
                UserName = "superuser",
                HomeLocationId = EventLog.EventLog.ROOT_LOCATION_ID               
            };
            // Runs before Add, so whatever it sets on the object is part of the inserted row.
            superEmployee.DisplayNameRefresh();

            // Add the SuperUser
            new EmployeeDb(mDbConnection, isService).Add(superEmployee);

            if (isService)
            {
                new UpdateManagers.EmployeeUpdater(
                    new WcfEmployeeUpdate()
                        { 
                            Employee = superEmployee,
                            EmployeeAccess = new WcfEmployeeAccess()
                            {
                                // Fake pw with fake salt, "superuser" and "sodiumchlorine16".
                                // Build the salted hash as if going through the promomt context
                                PwHash = SaltedHasher.GetHash("superuser","sodiumchlorine16"),
                                ForcePwChange = true
                            },
                            LocationProfiles = new System.Collections.Generic.List<WcfProfileRelation>(1)
                            { 
                                new WcfProfileRelation() 
                                {
                                    ProfileID = profileIdSuperUser, 
                                    TargetID = EventLog.EventLog.ROOT_LOCATION_ID
                                }
                            }
                        }, 
                    true).ManageUpdate(new ChangeLogging.LogInfo(mDbConnection, superEmployee.Id, DateTime.UtcNow));
            }
        }

        /// <summary>
        /// Adds the name to the log first, then drops the table only if it exists: through
        /// INFORMATION_SCHEMA.TABLES on SQL Server, or DROP TABLE IF EXISTS on SQLite. Any other
        /// engine value matches no case and drops nothing. The name goes straight into the SQL
        /// text, and DropAllTables passes only fixed literals.
        /// </summary>
        private void DropTable(string tableName, StringBuilder runningLog)
        {
            runningLog.AppendLine(tableName);
            
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:

                    using (DbCommand cmd = DalFactory.GetDbCommand(
                        @"IF EXISTS
                        (select * from INFORMATION_SCHEMA.TABLES where TABLE_NAME = '" + tableName + @"')
                        DROP TABLE " + tableName + ";", mDbConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    break;

                case DalFactory.SQLEngineType.SQLite:
                    using (DbCommand cmd = DalFactory.GetDbCommand(
                        @"DROP TABLE IF EXISTS " + tableName, mDbConnection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds, in order, the root location, a relation pairing the root ID with itself, and the
        /// root's default config. The location goes first because Configs has a foreign key to
        /// Locations.
        /// </summary>
        private void InsertRootLocation()
        {
            // NOTE: This is assuming that there has not already been a "root" location set in these tables (this is just adding a
            // single location into each table)
            LocationDb locationDb = new LocationDb(mDbConnection, mIsServiceDb);
            locationDb.Add(new WcfLocation(ToolControlSystem.Enums.LocationTypes.Normal)
            {
                Id = EventLog.EventLog.ROOT_LOCATION_ID,
                Name = "Top Level",
                Deactivated = false
            });
            new LocationTreeDb(mDbConnection).Add(new WcfIdRelation()
            {
                Id1 = EventLog.EventLog.ROOT_LOCATION_ID,
                Id2 = EventLog.EventLog.ROOT_LOCATION_ID
            });
            new ConfigDb(mDbConnection).Add(WcfConfig.GetDefault(EventLog.EventLog.ROOT_LOCATION_ID));
        }

        /// <summary>
        /// Called only on service databases. It adds a verification with ID 1 and the Calibration
        /// and Inspection maintenance types, each with custom text built from GUIStrings resources.
        /// </summary>
        private void InsertBackwardsCompatibleEntries()
        {
            //Verification
            VerificationDb verificationDb = new VerificationDb(mDbConnection, mIsServiceDb);
            verificationDb.Add(new WcfVerification()
            {
                Id = 1,
                Name = LocalizedText.GUIStrings.VerificationRequired,
                Description = LocalizedText.GUIStrings.VerificationRequired,
                CustomText = new WcfCustomText(LocalizedText.GUIStrings.ResourceManager, "VerificationRequired")
            });

            //MaintenanceTypes
            MaintenanceTypeDb calibrationDb = new MaintenanceTypeDb(mDbConnection, mIsServiceDb);
            calibrationDb.Add(new WcfMaintenanceType()
            {
                Id = (int)ToolControlSystem.Enums.MaintenanceTypes.Calibration,
                CustomText = new WcfCustomText(LocalizedText.GUIStrings.ResourceManager, "MaintenanceCalibration")
            });
            calibrationDb.Add(new WcfMaintenanceType()
            {
                Id = (int)ToolControlSystem.Enums.MaintenanceTypes.Inspection,
                CustomText = new WcfCustomText(LocalizedText.GUIStrings.ResourceManager, "MaintenanceInspection")
            });
        }

    }
}
