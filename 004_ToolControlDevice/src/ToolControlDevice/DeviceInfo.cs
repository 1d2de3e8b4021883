/*
 * Opens or creates the device's SQLite database and loads from it what the device program needs at
 * start: parameters, service parameters, the device record, its location, the applied config and
 * the parent location used for logging. The GUI type follows from the location type. The service
 * connection manager is built last, from the device's serial number and the service parameters
 * read. After construction the object keeps the logged-in employee and the session employee apart
 * and keeps the event log info in step with both. It also saves event logs to the same database
 * and routes command errors either straight through or to the error display.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Common;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Device.Login;
using GuiShared.Events;
using GuiShared.Printers;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlDevice.ServiceInterface;
using ToolControlDevice.StateManagers;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
    //  The device program's info object: its SQLite database (a new one set up for the serial number given), the device,
    //  its location, config and parameters read from it, the service connection, the overlays shown, and who is logged in
    public class DeviceInfo : NotifyPropertyChangedBase, IDeviceInfo, IObservableCollectionFactory, IServiceTimeSyncer
    {
        /// <summary>
        /// Created at the end of the constructor; ServiceInterface, ServiceInfo and StreamInterface
        /// read through it, and CloseServiceConnection disposes it.
        /// </summary>
        private readonly DeviceServiceConnectionManager mServiceConnection;

        public DeviceInfo(string databaseFile, string newSerialNumber = null, DeviceHardwareTypes newHardwareConfig = DeviceHardwareTypes.Unrecognized)
        {
            // These are made before the database is touched; ErrorHandlerFactory has to exist
            // before CommandFactory, which takes it.
            EventManager = new EventManager();
            ErrorHandlerFactory = HandleErrors;
            CommandFactory = new CommandFactory(ErrorHandlerFactory, ToolControlGUI.ThreadHelper.RefreshCommandCanExecute);
            ServiceWrapper = new ServiceOperationWrapper(this);
            Overlays = new OverlayManager(this);

            // A static setting shared by every DalFactory caller, set before the connection string
            // is built so that it is a SQLite one.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            // The file's existence is checked before any connection is opened, and it decides
            // whether the device tables are set up below.
            bool isNew = !File.Exists(databaseFile);
            DbConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(databaseFile);
            using (DbConnection conn = DalFactory.GetDbConnection(DbConnectionString))
            {
                conn.Open();
                if (isNew)
                {
                    Log.Write($"Setting up the device database {databaseFile} for {newSerialNumber}");
                    // A new database gets its tables, then the serial number and the hardware
                    // config as parameters (the config stored as a long from the enum's int), so
                    // the reads that follow find them.
                    new TableCreation(conn, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup(newSerialNumber);
                    var parametersDb = new DeviceParametersDb(conn);
                    parametersDb.UpdateSingleParameter(ParameterNamesDevice.SerialNumber, newSerialNumber);
                    parametersDb.UpdateSingleParameter(ParameterNamesDevice.HardwareConfig, valueLong: (int)newHardwareConfig);
                }
                // The reads form a chain: the device record's InventoryLocationId gives the
                // location, and the location's Id gives the applied config and the parent logging
                // location.
                DeviceParameters = ReadDeviceParameters(new DeviceParametersDb(conn));
                DeviceParameters.ServiceParameters = new ServiceParametersDb(conn).GetServiceParameters();
                Device = new WcfDeviceGetter(conn).GetForCurrentDevice();
                DeviceLocation = new WcfLocationGetter(conn).GetByPrimaryKey(Device.InventoryLocationId);
                DeviceConfig = new WcfConfigGetter(conn).GetAppliedConfigForLocationId(DeviceLocation.Id);
                EventInfo.DeviceParentLocationId = new LocationTreeDb(conn).GetParentLocationLoggingForLocationId(DeviceLocation.Id);
            }
            // Only these five location types have a GUI of their own; any other type gets the
            // generic device GUI.
            GuiType = DeviceLocation.LocationType switch
            {
                LocationTypes.ToolCrib => GuiTypes.ToolCrib,
                LocationTypes.LockerHub => GuiTypes.LockerHub,
                LocationTypes.Portal => GuiTypes.Portal,
                LocationTypes.ControlledAccessBox => GuiTypes.ControlledAccessBox,
                LocationTypes.RotaryTambour => GuiTypes.RotaryTambour,
                _ => GuiTypes.Device,
            };
            EventInfo.DeviceLocationId = DeviceLocation.Id;
            // Loaded from the device config override file.
            ConfigOverrides = ConfigOverrides.Load();

            var serviceParameters = DeviceParameters.ServiceConnectionParams;
            Log.Write(serviceParameters.IsValid() ? $"Service at {serviceParameters.LogInfo()}" : "No service connection parameters, the device runs on its database alone");
            // The connection manager is created even without valid parameters; in that case
            // ServiceInterface below returns null.
            mServiceConnection = new DeviceServiceConnectionManager(Device.SerialNumber, serviceParameters, this, new DeviceServiceConnector(), this);
        }

        public OverlayManager Overlays { get; }
        public IStateManager HardwareLayer { get; set; }
        public ConfigOverrides ConfigOverrides { get; }

        public IEventAggregator EventManager { get; }
        public GuiTypes GuiType { get; }
        public GuiTypes ApplicationType => GuiType;
        public DbConnectionStringBuilder DbConnectionString { get; }
        public IUserDefinedFieldCacheProvider UserDefinedFieldCache => null;
        public bool SupportsDbAccess => true;

        public WcfDevice Device { get; }
        public WcfLocation DeviceLocation { get; }
        public WcfLocation CurrentLocation => DeviceLocation;
        public WcfConfig DeviceConfig { get; }
        public WcfDeviceParameters DeviceParameters { get; }
        public EventLogInfo EventInfo { get; } = new EventLogInfo();
        public string SelectedLanguage => System.Globalization.CultureInfo.CurrentUICulture.Name;
        public List<PrinterConfig> Printers { get; } = new List<PrinterConfig>();

        public WcfEmployee CurrentEmployee { get; private set; } = EmployeeDefaults.EmployeeLocked;
        /// <summary>
        /// Compared by Id, so any employee whose Id equals the locked default's counts as not
        /// logged in.
        /// </summary>
        public bool IsEmployeeLoggedIn => CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
        public bool[] CurrentEmployeePermissionsAtDevice { get; private set; } = new bool[0];
        public WcfEmployee SessionEmployee { get; private set; } = EmployeeDefaults.EmployeeLocked;

        /// <summary>
        /// Null whenever the stored connection parameters are invalid, whatever the connection
        /// manager holds.
        /// </summary>
        public IDeviceService ServiceInterface => DeviceParameters.ServiceConnectionParams.IsValid() ? mServiceConnection?.GetServiceInterface() : null;
        public ServiceOperationWrapper ServiceWrapper { get; }
        public WcfServiceInfo ServiceInfo => mServiceConnection?.ServiceInfo;
        /// <summary>
        /// Null unless the manager reports a live connection.
        /// </summary>
        public IFileStreamService StreamInterface => mServiceConnection?.IsConnected == true ? mServiceConnection.StreamService : null;
        public string StreamToken { get; set; }

        public CommandFactory CommandFactory { get; }
        public ErrorHandlerDelegate ErrorHandlerFactory { get; }
        public EmbeddedDisplayManager EmbeddedDisplay => null;
        public IObservableCollectionFactory ObservableCollectionFactory => this;

        public ObservableCollectionRangeBase<T> Create<T>()
        {
            return new ObservableCollectionRange<T>();
        }

        public string IdAndTimeStamp()
        {
            // Serial number and local time; a null Device leaves only a leading space before the
            // time.
            return $"{Device?.SerialNumber} {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
        }

        public string IdAndTimeStamp(bool include6DigitId = false, bool waitTillDeviceIsFound = false)
        {
            // With include6DigitId the device's tool ID is zero-padded to six digits, so 42
            // becomes 000042.
            return include6DigitId ? $"{Device?.SerialNumber} {Device?.ToolId:D6} {DateTime.Now:yyyy-MM-dd HH:mm:ss}" : IdAndTimeStamp();
        }

        public void SaveEventLogToDatabase(WcfEventLog eventLog)
        {
            SaveEventLogsToDatabase(new List<WcfEventLog> { eventLog });
        }

        /// <summary>
        /// Opens a connection of its own on each call, so it depends on nothing but the connection
        /// string set in the constructor.
        /// </summary>
        public void SaveEventLogsToDatabase(List<WcfEventLog> eventLogs)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(DbConnectionString))
            {
                conn.Open();
                new EventLogDb(conn).AddEventLogs(eventLogs);
            }
        }

        /// <summary>
        /// A null employee is stored as the locked default, so IsEmployeeLoggedIn stays false, and
        /// null permissions become an empty array; EventInfo gets the given employee's Id, or null
        /// when there is none.
        /// </summary>
        public void SetLoggedInEmployee(WcfEmployee employee, bool[] combinedPermissions)
        {
            CurrentEmployee = employee ?? EmployeeDefaults.EmployeeLocked;
            OnPropertyChanged(nameof(CurrentEmployee));
            CurrentEmployeePermissionsAtDevice = combinedPermissions ?? new bool[0];
            EventInfo.CurrentEmployeeId = employee?.Id;
            Log.Write(Log.Type.Activity, $"Employee {employee?.Id} logged in");
            // Published after CurrentEmployee and the permissions are set, so subscribers read the
            // new state.
            EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(CurrentEmployee);
        }

        public void SetLoggedOutEmployee()
        {
            Log.Write(Log.Type.Activity, $"Employee {CurrentEmployee.Id} logged out");
            CurrentEmployee = EmployeeDefaults.EmployeeLocked;
            OnPropertyChanged(nameof(CurrentEmployee));
            CurrentEmployeePermissionsAtDevice = new bool[0];
            EventInfo.CurrentEmployeeId = null;
            EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(CurrentEmployee);
        }

        public void StartSession(LogInCompleteData logInData)
        {
            // The session employee is kept apart from CurrentEmployee: logging out doesn't end the
            // session, and EndSession logs no one out.
            SessionEmployee = logInData.Employee ?? EmployeeDefaults.EmployeeLocked;
            EventInfo.UpdateWorkLocationData(logInData.WorkLocation?.Id, logInData.WorkLocation, logInData.LocationGeneric, logInData.WorkOrder);
        }

        public void EndSession(DateTime timeStamp, bool duringDiagnostics = false)
        {
            Log.Write(Log.Type.Activity, $"Session of employee {SessionEmployee.Id} ended at {timeStamp:u}{(duringDiagnostics ? " during diagnostics" : string.Empty)}");
            SessionEmployee = EmployeeDefaults.EmployeeLocked;
            // Clears the work location data that StartSession passed to EventInfo.
            EventInfo.UpdateWorkLocationData(null, null, null, null);
        }

        public bool IsOverlayShowing()
        {
            return Overlays.CurrentOverlay != null;
        }

        public void CloseAllOverlays(OverlayFinishTypes finishType)
        {
            // Loops over a snapshot of the overlays, so changes to the collection while overlays
            // are cancelled don't affect the loop.
            foreach (AbstractOverlayBaseVM overlay in Overlays.Overlays.ToArray())
            {
                overlay.HardCancel(finishType);
            }
        }

        /// <summary>
        /// A parameter missing from the database gives null text, false for flags, and 0 for the
        /// port, the hardware config and the rechargeable config; nullable longs stay null.
        /// </summary>
        private static WcfDeviceParameters ReadDeviceParameters(DeviceParametersDb parametersDb)
        {
            return new WcfDeviceParameters
            {
                SerialNumber = parametersDb.Get(ParameterNamesDevice.SerialNumber)?.ValueText,
                DeviceTokenString = parametersDb.Get(ParameterNamesDevice.TOKEN)?.ValueText,
                Locked = parametersDb.Get(ParameterNamesDevice.Locked)?.ValueBoolean ?? false,
                ServiceConnectionParams = new ServiceConnectionParameters(parametersDb.Get(ParameterNamesDevice.ServiceComputerName)?.ValueText,
                    parametersDb.Get(ParameterNamesDevice.ServicePort)?.ValueLong ?? 0, parametersDb.Get(ParameterNamesDevice.ServiceUseHttps)?.ValueBoolean ?? false)
                {
                    HttpsServicePath = parametersDb.Get(ParameterNamesDevice.ServiceHttpsServicePath)?.ValueText,
                    HttpsStreamingPath = parametersDb.Get(ParameterNamesDevice.ServiceHttpsStreamingPath)?.ValueText,
                },
                ResumeJoinServiceCredentialType = parametersDb.Get(ParameterNamesDevice.ResumeJoinServiceToken)?.ValueLong,
                ResumeJoinServiceToken = parametersDb.Get(ParameterNamesDevice.ResumeJoinServiceToken)?.ValueText,
                ResumeJoinServiceToken2 = parametersDb.Get(ParameterNamesDevice.ResumeJoinServiceToken2)?.ValueText,
                HardwareConfig = (DeviceHardwareTypes)(parametersDb.Get(ParameterNamesDevice.HardwareConfig)?.ValueLong ?? 0),
                RechargeableHardwareConfig = parametersDb.Get(ParameterNamesDevice.DeviceBatteryTest)?.ValueLong ?? 0,
                SecurityCamerasEnabled = parametersDb.Get(ParameterNamesDevice.HasAllCameras)?.ValueBoolean ?? false,
                HasLockerHub = parametersDb.Get(ParameterNamesDevice.HasLockerHub)?.ValueBoolean ?? false,
                SecondaryBadgeReaderDeviceID = parametersDb.Get(ParameterNamesDevice.SecondaryBadgeReaderDeviceID)?.ValueLong,
            };
        }

        public void CloseServiceConnection()
        {
            mServiceConnection.Dispose();
        }

        bool IServiceTimeSyncer.UpdateTimeSyncStatus(string serviceName, GuiShared.Diagnostics.DiagnosticTestMonitor monitor)
        {
            return TimeSyncer.UpdateTimeSyncStatus(serviceName, monitor);
        }

        private void HandleErrors(Action action, ConditionLocations location, HandlerType handlerType)
        {
            // Code handlers run the action with no handling, so its exceptions go to the caller;
            // every other handler type goes through the display handler with the location.
            if (handlerType == HandlerType.Code)
            {
                action();
            }
            else
            {
                ExceptionHelper.ExceptionDisplayHandler(location, this, action);
            }
        }
    }
}
