using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Transactions;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Update;
using ToolControl.Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Tests.Database
{
    /// <summary>
    /// A database TableCreation made, and an update manager run on it the way AbstractGuiUpdater runs one.
    /// The service schema's ids are SQL Server identities, so a Service target gets the tables only (no defaults)
    /// </summary>
    public sealed class UpdateRig : IDisposable
    {
        private readonly string mFile = Path.Combine(Path.GetTempPath(), $"tc-{Guid.NewGuid():N}.db");
        private readonly DbConnection mConnection;

        public UpdateRig(TableCreation.DatabaseTargets target = TableCreation.DatabaseTargets.Admin)
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(mFile);
            mConnection = DalFactory.GetDbConnection(ConnectionString);
            mConnection.Open();
            var tables = new TableCreation(mConnection, target);
            tables.CreateDatabaseTablesFromScratch();
            if (target != TableCreation.DatabaseTargets.Service)
            {
                tables.DefaultTableInitialization();
            }
        }

        /// <summary>
        /// A device database as a new device sets it up: the device at location 2 under the root, its own tool 1
        /// </summary>
        public UpdateRig(string deviceSerialNumber)
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(mFile);
            mConnection = DalFactory.GetDbConnection(ConnectionString);
            mConnection.Open();
            new TableCreation(mConnection, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup(deviceSerialNumber);
        }

        public EventLogInfo DeviceEventInfo => new EventLogInfo { DeviceLocationId = 2, DeviceParentLocationId = 1, CurrentEmployeeId = 1 };

        public DbConnectionStringBuilder ConnectionString { get; }

        public DbConnection Connection => mConnection;

        /// <summary>
        /// Validate on its own connection, then ManageUpdate, LogChanges and the logs saved (saveEventLogs) in one TransactionScope;
        /// returns the logs
        /// </summary>
        public List<WcfEventLog> Run(IDbUpdateManager updater, int employeeId = 1, bool saveEventLogs = true)
        {
            var errors = updater.Validate(new LogInfo(mConnection, -1, DateTime.UtcNow));
            if (errors.Count > 0)
            {
                throw new ToolControlValidationException(updater.ConditionLocation, errors);
            }
            var logInfo = new LogInfo(ConnectionString, employeeId, DateTime.UtcNow);
            List<WcfEventLog> logs;
            using (var scope = new TransactionScope())
            using (var con = DalFactory.GetDbConnection(ConnectionString))
            {
                con.Open();
                logInfo.DbConnection = con;
                updater.ManageUpdate(logInfo);
                logs = saveEventLogs ? updater.LogChanges(logInfo) : new List<WcfEventLog>();
                new EventLogDb(con, false).AddEventLogs(logs);
                scope.Complete();
            }
            return logs;
        }

        /// <summary>
        /// A tool at the device (its master tool and default tool made too, with the master tool's id)
        /// </summary>
        public void AddTool(int toolId, int masterToolId, IssueBehavior behavior, decimal quantity = 1)
        {
            if (Scalar($"SELECT ID FROM MasterTools WHERE ID = {masterToolId}") == null)
            {
                new MasterToolDb(mConnection, false, null).Add(new WcfMasterTool { Id = masterToolId, PartNumber = "P" + masterToolId, Description = "Tool " + masterToolId, IssueBehavior = behavior });
                new DefaultToolDb(mConnection, false).Add(new WcfDefaultTool(masterToolId, "P" + masterToolId, "Tool " + masterToolId, masterToolId, behavior));
            }
            new ToolsDb(mConnection, false).Add(new WcfTool(masterToolId, masterToolId, 2, 1, null, toolId) { Quantity = quantity });
        }

        public object Scalar(string sql)
        {
            var value = DalFactory.GetDbCommand(sql, mConnection).ExecuteScalar();
            return value is int i ? (long)i : value is DBNull ? null : value;
        }

        public void Execute(string sql)
        {
            DalFactory.GetDbCommand(sql, mConnection).ExecuteNonQuery();
        }

        public void Dispose()
        {
            mConnection.Dispose();
            File.Delete(mFile);
        }
    }
}
