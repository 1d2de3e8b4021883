using System;
using System.Data.Common;
using System.IO;
using ToolControl.Database;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Tests.Database
{
    /// <summary>
    /// A database TableCreation made, and rows put into it
    /// </summary>
    public sealed class UpdateRig : IDisposable
    {
        /// <summary>
        /// A unique file per rig keeps tests that run in parallel from sharing a database.
        /// </summary>
        private readonly string mFile = Path.Combine(Path.GetTempPath(), $"tc-{Guid.NewGuid():N}.db");
        private readonly DbConnection mConnection;

        /// <summary>
        /// An admin client database with its defaults: the root location 1, the super user 1
        /// </summary>
        public UpdateRig()
        {
            // SQLEngine is a static, process-wide setting. It is set before the connection string
            // and connection are built, because both go through DalFactory.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            ConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(mFile);
            mConnection = DalFactory.GetDbConnection(ConnectionString);
            mConnection.Open();
            // The tables must exist before DefaultTableInitialization fills in the root location
            // and the super user.
            var tables = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tables.CreateDatabaseTablesFromScratch();
            tables.DefaultTableInitialization();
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

        /// <summary>
        /// This matches the layout NewDeviceTableSetup creates: the device at location 2, the root
        /// at 1, and employee 1.
        /// </summary>
        public EventLogInfo DeviceEventInfo => new EventLogInfo { DeviceLocationId = 2, DeviceParentLocationId = 1, CurrentEmployeeId = 1 };

        public DbConnectionStringBuilder ConnectionString { get; }

        public DbConnection Connection => mConnection;

        /// <summary>
        /// A location under a parent, as its row and its place in the tree
        /// </summary>
        public void AddLocation(int id, LocationTypes type, int parentId, string name = null)
        {
            new LocationDb(mConnection).Add(new WcfLocation(type) { Id = id, Name = name ?? "L" + id });
            new LocationTreeDb(mConnection).Add(new WcfIdRelation { Id1 = parentId, Id2 = id });
        }

        /// <summary>
        /// A tool at the device (its master tool and default tool made too, with the master tool's id)
        /// </summary>
        public void AddTool(int toolId, int masterToolId, IssueBehavior behavior, decimal quantity = 1)
        {
            // The master tool and default tool are made only once per id. A later tool on the same
            // master tool reuses them.
            if (Scalar($"SELECT ID FROM MasterTools WHERE ID = {masterToolId}") == null)
            {
                new MasterToolDb(mConnection, false, null).Add(new WcfMasterTool { Id = masterToolId, PartNumber = "P" + masterToolId, Description = "Tool " + masterToolId, IssueBehavior = behavior });
                new DefaultToolDb(mConnection, false).Add(new WcfDefaultTool(masterToolId, "P" + masterToolId, "Tool " + masterToolId, masterToolId, behavior));
            }
            // Every tool is placed at the device's location 2.
            new ToolsDb(mConnection, false).Add(new WcfTool(masterToolId, masterToolId, 2, 1, null, toolId) { Quantity = quantity });
        }

        public object Scalar(string sql)
        {
            var value = DalFactory.GetDbCommand(sql, mConnection).ExecuteScalar();
            // An int is widened to long, so tests can compare with long literals whichever type
            // the provider returns. DBNull becomes null, so a NULL value and a missing row read
            // the same.
            return value is int i ? (long)i : value is DBNull ? null : value;
        }

        public void Execute(string sql)
        {
            DalFactory.GetDbCommand(sql, mConnection).ExecuteNonQuery();
        }

        public void Dispose()
        {
            mConnection.Dispose();
            // The file is deleted only after the connection that holds it is disposed.
            File.Delete(mFile);
        }
    }
}
