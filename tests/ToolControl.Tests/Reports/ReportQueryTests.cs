/*
 * Builds a throwaway SQLite admin database for each test and fills it with a small location tree
 * and three tools. Report queries are then run against it. ToolsIssuedReport is checked end to end
 * through GetReportData. The event forensics node is checked by putting its WHERE filter and
 * parameters into a query written by hand. The constructor has to create the tables before it
 * inserts anything, and Dispose closes the connection before deleting the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using ToolControl.Database;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlReports.Reports;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.Reports
{
    public class ReportQueryTests : IDisposable
    {
        /// <summary>
        /// A new file name for each instance keeps tests from sharing a database.
        /// </summary>
        private readonly string mFile = Path.Combine(Path.GetTempPath(), $"tc-{Guid.NewGuid():N}.db");
        private readonly DbConnectionStringBuilder mConnectionString;
        private readonly DbConnection mConnection;

        public ReportQueryTests()
        {
            // The engine is set first, because the DalFactory calls below depend on it.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString(mFile);
            mConnection = DalFactory.GetDbConnection(mConnectionString);
            mConnection.Open();
            // Creates the full schema, then the default rows. The tests rely on rows from these,
            // such as location 1, the superuser employee and the status types.
            var tables = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tables.CreateDatabaseTablesFromScratch();
            tables.DefaultTableInitialization();

            // Top Level (1) > Crib A (900) > Drawer A1 (901); Top Level > Crib B (902)
            Execute(@"INSERT INTO Locations (ID, Deactivated, Name, LocationType) VALUES (900, 0, 'Crib A', 11), (901, 0, 'Drawer A1', 0), (902, 0, 'Crib B', 0);
                INSERT INTO LocationsClosure VALUES (900, 900, 0), (1, 900, 1), (901, 901, 0), (900, 901, 1), (1, 901, 2), (902, 902, 0), (1, 902, 1);
                INSERT INTO MasterTools (ID, Deactivated, PartNumber, Description, IssueBehavior, RecordChildEvents, StatusOnTemplateMismatch) VALUES (900, 0, 'PN-1', 'Torque wrench', 0, 0, 0);
                INSERT INTO DefaultTools VALUES (900, 'PN-1', 'Torque wrench', 900, 0);
                INSERT INTO Tools (ID, Deactivated, MasterToolID, DefaultToolID, HomeLocationID, DeviceLocationID, SerialNumber, Quantity)
                VALUES (900, 0, 900, 900, 901, 900, 'SN-HOME-A', 1), (901, 0, 900, 900, 902, 902, 'SN-B', 1), (902, 0, 900, 900, 902, 902, 'SN-TO-A', 1);");
        }

        public void Dispose()
        {
            // The connection has to close before the file is deleted, or the file is still in use.
            mConnection.Dispose();
            File.Delete(mFile);
        }

        /// <summary>
        /// Runs one or more statements and returns the first column of the first row, or null when
        /// there are no rows.
        /// </summary>
        private object Execute(string sql)
        {
            return DalFactory.GetDbCommand(sql, mConnection).ExecuteScalar();
        }

        [Fact]
        public void ToolsIssuedReportKeepsToolsOfTheLocationSubtree()
        {
            // issued from their homes, and SN-TO-A from Crib B into Drawer A1
            Execute(@"INSERT INTO IssuedTools SELECT t.ID, t.ID, e.ID, CASE t.ID WHEN 902 THEN 901 ELSE t.HomeLocationID END, NULL, NULL, '2024-01-01 08:00:00', 0, 1, 0
                FROM Tools t, Employees e WHERE t.ID >= 900 AND e.UserName = 'superuser';
                INSERT INTO ToolStatus SELECT 900, MIN(ID), NULL, NULL, '2024-01-01 08:00:00' FROM StatusTypes;");
            // This is the English name of the status given to tool 900.
            var statusName = Execute("SELECT ct.en FROM StatusTypes st JOIN CustomText ct ON ct.ID = st.NameTextID ORDER BY st.ID LIMIT 1");
            // Crib A's id 900 is passed with the request, so the report is limited to Crib A and
            // the locations below it.
            var request = new WcfReportRequestData(ReportTypes.ToolsIssued, mConnectionString, "en-US", "UTC", 900, null, 0);
            var report = new ToolsIssuedReport(request, null, false);
            // Turns on the ToolStatus column so the rows carry it.
            report.RootNode.GetDescendants().Single(x => x.ColumnHeader == ReportHeadersEnum.ToolStatus).ColumnSelected = true;

            // Sorting by serial makes the checks independent of the order the query returns rows
            // in.
            var rows = report.GetReportData().Rows.Cast<DataRow>().OrderBy(x => x["SerialNumber"]).ToList();

            // SN-B is left out because it is issued at Crib B, outside Crib A's subtree. SN-TO-A
            // is kept because it is issued into Drawer A1.
            Assert.Equal(new[] { "SN-HOME-A", "SN-TO-A" }, rows.Select(x => x["SerialNumber"]));
            // StorageLocation is each tool's home, not where it was issued, so SN-TO-A shows Crib
            // B.
            Assert.Equal(new object[] { "Drawer A1", "Crib B" }, rows.Select(x => x["StorageLocation"]));
            // Only tool 900 has a status, so the other row gets DBNull.
            Assert.Equal(new[] { statusName, DBNull.Value }, rows.Select(x => x["ToolStatus"]));
        }

        [Fact]
        public void EventForensicsFilterKeepsEventsOfItsTool()
        {
            // Event 1 names tool 900 as its data and event 2 as its ToolID. Event 3 is a manual
            // pod add in drawer 3 of device 900. Event 4 differs from it only by drawer, and event
            // 5 belongs to tool 901.
            Execute($@"INSERT INTO EventLog (ID, EventTime, ActionID, ToolID, Drawer, DataType, DataIdIs, DeviceID, ParentSourceID) VALUES
                (1, '2024-01-01', 0, NULL, NULL, {(int)EventLogDataTypes.Tool}, 900, NULL, 1),
                (2, '2024-01-01', 0, 900, NULL, {(int)EventLogDataTypes.Employee}, 5, NULL, 1),
                (3, '2024-01-01', {(int)LogActions.AddedToPodManually}, NULL, 3, {(int)EventLogDataTypes.Employee}, 5, 900, 1),
                (4, '2024-01-01', {(int)LogActions.AddedToPodManually}, NULL, 4, {(int)EventLogDataTypes.Employee}, 5, 900, 1),
                (5, '2024-01-01', 0, 901, NULL, {(int)EventLogDataTypes.Tool}, 901, NULL, 1);");
            var node = new EventForensicsNode(null);
            // Focuses the node on tool 900. The 3 and the second 900 match the drawer and device
            // of event 3, which is kept, while event 4 in drawer 4 is not.
            node.ActivateForensicsMode(EventLogDataTypes.Tool, 900, 3, 900, LocationTypes.SUDS, "SN-HOME-A", null);

            var parameters = new List<DbParameter>();
            // The filter is written against the aliases el and mt and adds its parameters to the
            // list. Those parameters must be on the command before it runs.
            var command = DalFactory.GetDbCommand($@"SELECT el.ID FROM EventLog el LEFT JOIN Tools t ON t.ID = el.ToolID LEFT JOIN MasterTools mt ON mt.ID = t.MasterToolID
                WHERE {node.GetSqlWhereFilter("el", "mt", parameters)} ORDER BY el.ID", mConnection);
            command.Parameters.AddRange(parameters.ToArray());
            var ids = new List<long>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt64(0));
                }
            }

            // Only the events tied to tool 900 remain: 1, 2 and 3.
            Assert.Equal(new long[] { 1, 2, 3 }, ids);
        }
    }
}
