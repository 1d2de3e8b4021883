using System;
using System.Data.Common;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// The issued tools the dashboard counts, copied into temporary tables of one connection: every issued tool (system), those
    /// issued from devices or to work locations under the filter location (filtered), and of each the tools managed out of box (a status that hides the
    /// issued tool)
    /// </summary>
    public class BasicIssuedToolTempDb
    {
        public readonly string ISSUED_SYSTEM_TEMP_TABLE_NAME = "temp.DashboardIssuedSystem";
        public readonly string OUTOFBOX_SYSTEM_TEMP_TABLE_NAME = "temp.DashboardOutOfBoxSystem";
        public readonly string ISSUED_FILTERED_TEMP_TABLE_NAME = "temp.DashboardIssuedFiltered";
        public readonly string OUTOFBOX_FILTERED_TEMP_TABLE_NAME = "temp.DashboardOutOfBoxFiltered";

        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Opens a connection on the database, fills the temporary tables for the filter location and runs the action on them
        /// </summary>
        public static void ExecuteAction(DbConnectionStringBuilder dbConnectionString, int filterLocationId, Action<DbConnection, BasicIssuedToolTempDb> theAction)
        {
            using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                var basicIssuedToolTempDb = new BasicIssuedToolTempDb(dbConnection);
                basicIssuedToolTempDb.Fill(filterLocationId);
                theAction(dbConnection, basicIssuedToolTempDb);
            }
        }

        private BasicIssuedToolTempDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        private void Fill(int filterLocationId)
        {
            var issuedTools = @"
SELECT
   it.ToolID
  ,it.EmployeeID
  ,it.LocationID
  ,t.DeviceLocationID
  ,it.Quantity
FROM IssuedTools it
INNER JOIN Tools t ON t.ID = it.ToolID";
            var outOfBox = @"
WHERE it.ToolID IN
(
   SELECT ts.ToolID
   FROM ToolStatus ts
   INNER JOIN StatusTypes st ON st.ID = ts.StatusID
   WHERE st.HideIssuedTool = 1
)";
            var filtered = @"
(t.DeviceLocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @filterLocationId)
 OR it.LocationID IN (SELECT Descendant FROM LocationsClosure WHERE Ancestor = @filterLocationId))";

            NonQuery(mDbConnection, $"CREATE TEMP TABLE {ISSUED_SYSTEM_TEMP_TABLE_NAME} AS {issuedTools}");
            NonQuery(mDbConnection, $"CREATE TEMP TABLE {OUTOFBOX_SYSTEM_TEMP_TABLE_NAME} AS {issuedTools} {outOfBox}");
            NonQuery(mDbConnection, $"CREATE TEMP TABLE {ISSUED_FILTERED_TEMP_TABLE_NAME} AS {issuedTools} WHERE {filtered}",
                P("@filterLocationId", System.Data.SqlDbType.Int, filterLocationId));
            NonQuery(mDbConnection, $"CREATE TEMP TABLE {OUTOFBOX_FILTERED_TEMP_TABLE_NAME} AS {issuedTools} {outOfBox} AND {filtered}",
                P("@filterLocationId", System.Data.SqlDbType.Int, filterLocationId));
        }

        /// <summary>
        /// Per device (InventoryLocationID): the quantity issued from it (issuedCount) and the employees who have it (employeesWithIssuedCount)
        /// </summary>
        public string DeviceIssuedCountQuery()
        {
            return $@"
SELECT
  dev.InventoryLocationID
 ,IFNULL(SUM(fi.Quantity), 0) AS issuedCount
 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
FROM Devices dev
LEFT JOIN {ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.DeviceLocationID = dev.InventoryLocationID
GROUP BY dev.InventoryLocationID";
        }

        /// <summary>
        /// Per device (InventoryLocationID): the quantity issued from it that is managed out of box (issuedCount)
        /// </summary>
        public string DeviceOutOfBoxToolQuery()
        {
            return $@"
SELECT
  dev.InventoryLocationID
 ,IFNULL(SUM(fi.Quantity), 0) AS issuedCount
FROM Devices dev
LEFT JOIN {OUTOFBOX_SYSTEM_TEMP_TABLE_NAME} fi ON fi.DeviceLocationID = dev.InventoryLocationID
GROUP BY dev.InventoryLocationID";
        }

        /// <summary>
        /// Per device (InventoryLocationID): the statuses that generate an alert on the tools issued from it, but for tools managed out of box (alertCount)
        /// </summary>
        public string DeviceAlertsToolCountQuery()
        {
            return $@"
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN {ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.DeviceLocationID = dev.InventoryLocationID
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
fi.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY dev.InventoryLocationID";
        }

        /// <summary>
        /// Per device (InventoryLocationID): the statuses that generate an alert on the tools in its drop-off compartments (alertCount)
        /// </summary>
        public string DeviceDropOffAlertsToolCountQuery()
        {
            return $@"
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN Compartments c ON c.LocationID = dev.InventoryLocationID AND c.Type = {(int)CompartmentTypes.DropOff}
INNER JOIN ToolStatus ts ON ts.ToolID = c.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1
GROUP BY dev.InventoryLocationID";
        }
    }
}
