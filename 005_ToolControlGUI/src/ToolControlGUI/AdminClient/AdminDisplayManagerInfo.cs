/*
 * Sets up the admin client's shared state. It selects SQLite, creates the local database with the
 * admin schema and default rows when the file is missing, opens a device service channel only for
 * valid parameters, and loads the field cache and printer preferences. Login reads the employee
 * from the local database and publishes employee and location events. ConnectToService connects
 * and fetches a stream token and service info. It then rebuilds the local database from the
 * service in one transaction scope and signs the same badge in again against the rebuilt data.
 * With invalid parameters the service interface stays null and ConnectToService returns at once.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.ServiceModel;
using System.Transactions;
using Common;
using Common.EventAggregator;
using GuiShared;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Events;
using GuiShared.Printers;
using GuiShared.ServiceInterface;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.AdminClient
{
    //  The admin client's info object: its SQLite database (made with the admin schema the first time, rebuilt from the service's
    //  tables at each connection), the service and stream channels as 003 makes them, the error handler and command factory,
    //  and the employee signed in
    public class AdminDisplayManagerInfo : IDisplayManagerInfo, IObservableCollectionFactory
    {
        private readonly ServiceOperationWrapper mServiceWrapper;
        private readonly IDeviceService mServiceInterface;
        private readonly ServiceConnectionParameters mServiceParameters;
        private readonly DeviceServiceConnector mConnector = new DeviceServiceConnector();
        private ChannelFactory<IFileStreamService> mStreamChannelFactory;
        private string mBadge;

        public AdminDisplayManagerInfo(string databaseFile, ServiceConnectionParameters serviceParameters)
        {
            EventManager = new EventManager();
            // Set before CommandFactory, which is given this handler.
            ErrorHandlerFactory = HandleErrors;
            CommandFactory = new CommandFactory(ErrorHandlerFactory);
            mServiceWrapper = new AdminServiceOperationWrapper(this);

            // The engine is chosen before any connection below is made.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            // Checked before anything here opens the file, so only a missing file gets the tables
            // and default rows.
            bool isNew = !File.Exists(databaseFile);
            DbConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(databaseFile);
            if (isNew)
            {
                Log.Write($"Creating the admin database {databaseFile}");
                using (var dbConnection = DalFactory.GetDbConnection(DbConnectionString))
                {
                    dbConnection.Open();
                    var tables = new TableCreation(dbConnection, TableCreation.DatabaseTargets.Admin);
                    tables.CreateDatabaseTablesFromScratch();
                    tables.DefaultTableInitialization();
                }
            }

            if (serviceParameters.IsValid())
            {
                Log.Write($"Service at {serviceParameters.LogInfo()}");
                mServiceParameters = serviceParameters;
                var callbacks = new ServiceCallbacks(this, Environment.MachineName, (location, condition) => Log.Write(condition.DevInfo()));
                mServiceInterface = mConnector.MakeDeviceChannelFactory(serviceParameters, callbacks).CreateChannel();
            }
            else
            {
                Log.Write("No service parameters, the admin client runs on its database alone");
            }
            using (var dbConnection = DalFactory.GetDbConnection(DbConnectionString))
            {
                dbConnection.Open();
                // Read once, at construction, from the local database.
                UserDefinedFieldCache = new UserDefinedFieldCacheManager(dbConnection);
            }
            // An empty list when there is no preferences file or it has no printer list.
            Printers = AdminPreferencesFileHelper.GetFromFile()?.Printers ?? new List<PrinterConfig>();
        }

        public IEventAggregator EventManager { get; }
        public GuiTypes GuiType => GuiTypes.AdminClient;
        public DbConnectionStringBuilder DbConnectionString { get; }
        public IUserDefinedFieldCacheProvider UserDefinedFieldCache { get; }
        public WcfEmployee CurrentEmployee { get; private set; }
        public bool IsEmployeeLoggedIn => CurrentEmployee != null;
        public WcfLocation CurrentLocation { get; private set; }
        public EventLogInfo EventInfo { get; } = new EventLogInfo();
        public string SelectedLanguage => System.Globalization.CultureInfo.CurrentUICulture.Name;
        public List<PrinterConfig> Printers { get; }

        public IDeviceService ServiceInterface => mServiceInterface;
        public ServiceOperationWrapper ServiceWrapper => mServiceWrapper;
        public WcfServiceInfo ServiceInfo { get; private set; }
        /// <summary>
        /// A new channel is made each time this is read; it is null until ConnectToService has
        /// created the stream channel factory.
        /// </summary>
        public IFileStreamService StreamInterface => mStreamChannelFactory?.CreateChannel();
        public string StreamToken { get; set; }

        public CommandFactory CommandFactory { get; }
        public ErrorHandlerDelegate ErrorHandlerFactory { get; }
        public EmbeddedDisplayManager EmbeddedDisplay => null;
        public IObservableCollectionFactory ObservableCollectionFactory => this;

        public ObservableCollectionRangeBase<T> Create<T>()
        {
            return new ObservableCollectionRange<T>();
        }

        //  Signs in the employee holding the badge at the top location; false when no active employee holds it
        public bool Login(string badge)
        {
            using (var dbConnection = DalFactory.GetDbConnection(DbConnectionString))
            {
                dbConnection.Open();
                var employee = new EmployeeDb(dbConnection).GetByBadge(badge);
                if (employee == null)
                {
                    Log.Write(Log.Type.Activity, "Login refused: no active employee holds the badge");
                    return false;
                }
                CurrentEmployee = employee;
                mBadge = badge;
                // Whoever signs in, the current location is always the root location.
                CurrentLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID);
            }
            // Set after the connection is closed, from the values read above.
            EventInfo.CurrentEmployeeId = CurrentEmployee.Id;
            EventInfo.DeviceLocationId = CurrentLocation.Id;
            Log.Write(Log.Type.Activity, $"Employee {CurrentEmployee.Id} signed in");
            EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Publish(CurrentEmployee);
            EventManager.GetEvent<CurrentLocationUpdatedEvent>().Publish(CurrentLocation);
            return true;
        }

        //  Connects as a device's connection manager does (its streaming port, stream token and service info; the employee's
        //  admin session is asked for when a call needs one), then rebuilds the database from the service's tables
        public void ConnectToService()
        {
            // Without valid service parameters there is no channel, so nothing connects or syncs.
            if (mServiceInterface == null)
            {
                return;
            }
            // The steps share one TryServiceOp, so a failure stops the ones after it. The order
            // matters: the stream factory needs the streaming port from Connect, and the sync
            // reads through StreamInterface with ServiceInfo.
            var result = mServiceWrapper.TryServiceOp(ConditionLocations.SERVICE_CONNECTION, () =>
            {
                var connectInfo = mServiceInterface.Connect(Environment.MachineName, DeviceServiceConnectionManager.CURRENT_SOFTWARE_VERSION);
                StreamToken = mServiceInterface.StreamTokenRequest();
                ServiceInfo = mServiceInterface.GetServiceInfo();
                mStreamChannelFactory = mConnector.MakeStreamChannelFactory(mServiceParameters, connectInfo.StreamingPort);
                SyncDatabaseWithService();
            }, out _);
            Log.Write($"Service connection: {result.DevInfo()}");
            // Only after a passing connection is the stored badge signed in again against the
            // rebuilt tables. If that fails, CurrentEmployee keeps its earlier value.
            if (result.Condition == ConditionCodes.PASS && !Login(mBadge))
            {
                Log.Write(Log.Type.Warning, "No active employee of the service holds the signed in badge");
            }
        }

        private void SyncDatabaseWithService()
        {
            Log.Write("Rebuilding the admin database from the service");
            // MaximumTimeout keeps a long rebuild from running into the default scope timeout.
            // Complete is reached only after the sync returns, so a failure leaves the scope
            // uncommitted.
            using (var scope = new TransactionScope(TransactionScopeOption.Required, TransactionManager.MaximumTimeout))
            using (var dbConnection = DalFactory.GetDbConnection(DbConnectionString))
            {
                dbConnection.Open();
                var tables = new TableCreation(dbConnection, TableCreation.DatabaseTargets.Admin);
                tables.DropAllTables();
                tables.CreateDatabaseTablesFromScratch();
                new DbSyncer(this).SyncWithService(StreamInterface, dbConnection, ServiceInfo);
                scope.Complete();
            }
        }

        /// <summary>
        /// A Code handler runs the action directly and lets exceptions reach the caller; every
        /// other type goes through the display handler.
        /// </summary>
        private void HandleErrors(Action action, ConditionLocations location, HandlerType handlerType)
        {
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
