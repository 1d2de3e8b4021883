namespace ToolControl.Database.Update
{
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Data.Common;
   using ToolControl.Database.DisplayClasses;
   using ToolControlSystem.Enums;
   using ToolControlSystem.Wcf;

   /// <summary>
   ///    An issued tool database access class
   /// </summary>
   public class IssuedToolTempDb
   {
      // This class contains extra queries that only SQLITE can reasonably run, dont think there is a LINQ equivalent, so designated its usage only for
      // SQLITE on the server
      private readonly BasicIssuedToolTempDb mBasicIssuedToolTempDb;
      private readonly DbConnection mDbConnection;

      /// <summary>
      /// Executes an action that requires a connection to sqlite database for the dashboard memory cache (all inventory). This function
      /// requires an open DbConnection
      /// </summary>
      /// <param name="dbConnectionString">The connection string information of the sqlite database</param>
      /// <param name="filterLocationId"> The id of the location to filter t tool statistics from</param>
      /// <param name="theAction">An action using a newly opened sqlite database connection</param>
      public static void ExecuteAction(DbConnectionStringBuilder dbConnectionString, int filterLocationId, Action<DbConnection, IssuedToolTempDb> theAction)
      {
         // The connection and BasicIssuedToolTempDb come from BasicIssuedToolTempDb.ExecuteAction.
         // The wrapper made here holds both, so use it only inside theAction and not after it
         // returns.
         BasicIssuedToolTempDb.ExecuteAction(dbConnectionString, filterLocationId, (dbConnection, basicIssuedToolTempDb) =>
         {
            theAction(dbConnection, new IssuedToolTempDb(dbConnection, basicIssuedToolTempDb));
         });
      }

      private IssuedToolTempDb(DbConnection dbConnection, BasicIssuedToolTempDb basicIssuedToolTempDb)
      {
         // The queries in this class use SQLite syntax such as IFNULL. Construction therefore
         // fails at once on any other engine instead of at the first query.
         if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLite)
         {
            // The constructor in this class should only ever use with SQLITE, if any other backend option asked
            // we throw an exception
            throw new NotSupportedException("This module only supports SQLITE DAL");
         }

         this.mDbConnection = dbConnection;
         this.mBasicIssuedToolTempDb = basicIssuedToolTempDb;
      }

      /// <summary>
      ///    Gets the system status display for the dashboard. This uses the filtered issued tools table. This also relies on whatever the last
      ///    currently inserted data in the dashboard sqlite database to obtain the data
      /// </summary>
      /// <returns>
      ///    The system status display
      /// </returns>
      public SystemStatusDataDisplay GetFilteredSystemStatusDisplay()
      {
         // Filtered and system table names go in pairs. Mixing a filtered issued table with a
         // system out-of-box table would build a display from two different scopes.
         return this.GetSystemStatusDataDisplay(this.mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME, this.mBasicIssuedToolTempDb.OUTOFBOX_FILTERED_TEMP_TABLE_NAME);
      }

      /// <summary>
      ///    Gets the system status display for the dashboard. This uses the system issued tools table. This also relies on whatever the last
      ///    currently inserted data in the dashboard sqlite database to obtain the data
      /// </summary>
      /// <returns>
      ///    The system status display
      /// </returns>
      public SystemStatusDataDisplay GetTotalSystemStatusDisplay()
      {
         return this.GetSystemStatusDataDisplay(this.mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, this.mBasicIssuedToolTempDb.OUTOFBOX_SYSTEM_TEMP_TABLE_NAME);
      }

      /// <summary>
      ///    Gets the system status display for the dashboard
      /// </summary>
      /// <param name="targetTableName">Base issued tools table name to use</param>
      /// <param name="outOfBoxTableName">Base out of box issued tools table to use</param>
      /// <returns>
      ///    The system status display
      /// </returns>
      private SystemStatusDataDisplay GetSystemStatusDataDisplay(string targetTableName, string outOfBoxTableName)
      {
         // If a query returns no row, the matching property keeps its default. Aggregate queries
         // without GROUP BY always return one row, so every property gets set.
         var retDisplay = new SystemStatusDataDisplay();
         // Count The Total Number of Tools that are currently being issued, the total number of employees who have issued tools,
         // and the total number of unique device Ids where these tools are still issued from.
         using (var command = DalFactory.GetDbCommand($@"
SELECT
   IFNULL(SUM(Quantity), 0)
  ,COUNT(DISTINCT EmployeeID)
  ,COUNT(DISTINCT DeviceLocationID)
FROM {targetTableName}
", this.mDbConnection))
         using (var reader = command.ExecuteReader())
         {
            if (reader.Read())
            {
               // SUM over an empty table is NULL, hence the IFNULL in the query, since
               // Convert.ToInt32 throws on DBNull. COUNT already yields 0. SQLite returns integers
               // as 64-bit values, so a total above int.MaxValue throws OverflowException here.
               retDisplay.ToolsIssued = Convert.ToInt32(reader[0]);
               retDisplay.UsersWithIssued = Convert.ToInt32(reader[1]);
               retDisplay.DevicesWithIssued = Convert.ToInt32(reader[2]);
            }
         }

         // Count The Total Number of tools that are issued with a status that generates an alert.
         using (var command = DalFactory.GetDbCommand($@"
SELECT
  COUNT(DISTINCT fi.ToolID) FROM {targetTableName} fi
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1
", this.mDbConnection))
         using (var reader = command.ExecuteReader())
         {
            if (reader.Read())
            {
               // COUNT(DISTINCT ToolID) counts a tool once even when it has several issued rows or
               // several alerting statuses. For example, one tool issued twice with two alerting
               // statuses counts as 1.
               retDisplay.ToolsIssuedAlerts = Convert.ToInt32(reader[0]);
            }
         }

         // Count The Total Number of tools that are out of box and are issued.
         using (var command = DalFactory.GetDbCommand($@"
SELECT
   IFNULL(SUM(Quantity), 0)
FROM {outOfBoxTableName}
", this.mDbConnection))
         using (var reader = command.ExecuteReader())
         {
            if (reader.Read())
            {
               retDisplay.ToolsIssuedManagedOutOfBox = Convert.ToInt32(reader[0]);
            }
         }

         return retDisplay;
      }

      /// <summary>
      ///    Gets the bar chart entries for the dashboard
      /// </summary>
      /// <param name="numEntriesToTake">The number of entries to take from top, to have visibility</param>
      /// <returns>
      ///    The bar chart entries
      /// </returns>
      public List<BarChartEntry> GetTopDevicesWithIssuedTools(int numEntriesToTake)
      {
         // Through UNION ALL, each issued row counts toward its device location and, when
         // LocationID is set, also toward that location. The join then keeps only non-work
         // locations. For example, a row with Quantity 3, DeviceLocationID 10 and LocationID 20
         // adds 3 to both 10 and 20, and 20 is dropped if it is a work location.
         using (var command = DalFactory.GetDbCommand(
            DalFactory.SelectTop(
                 $@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
SELECT id as id, SUM(qty) as Total FROM
(  SELECT
   DeviceLocationID AS id
  ,Quantity AS qty
FROM {this.mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME} it

UNION ALL

  SELECT
   LocationID AS id
  ,Quantity AS qty
FROM {this.mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME} it
WHERE LocationID IS NOT NULL
) tmp
GROUP BY id
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType != {(int)LocationTypes.WorkLocation}
ORDER BY total DESC
", "@numEntries"), this.mDbConnection))
         {
            // The parameter name must match the placeholder handed to SelectTop above.
            command.Parameters.Add(
               DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));

            var returnValues = new List<BarChartEntry>();
            using (var reader = command.ExecuteReader())
            {
               // Rows come sorted by total descending, so the first total is the largest and
               // becomes the shared maximum for every bar. Totals 12, 8 and 3 all get maxValue 12.
               // With no rows an empty list is returned and the default of 1 is never used.
               var setMax = false;
               var maxValue = 1;
               while (reader.Read())
               {
                  if (!setMax)
                  {
                     setMax = true;
                     maxValue = Convert.ToInt32(reader[2]);
                  }

                  returnValues.Add(new BarChartEntry(
                     Convert.ToInt32(reader[0]),
                     Convert.ToString(reader[1]),
                     Convert.ToInt32(reader[0]),
                     Convert.ToInt32(reader[2]),
                     maxValue,
                     HotLinkTargetTypes.TransactionsPage));
               }
            }

            return returnValues;
         }
      }

      /// <summary>
      ///    Gets the bar chart entries for the dashboard
      /// </summary>
      /// <param name="numEntriesToTake">The number of entries to take from top, to have visibility</param>
      /// <returns>
      ///    The bar chart entries
      /// </returns>
      public List<BarChartEntry> GetTopWorkLocationsWithIssuedTools(int numEntriesToTake)
      {
         // Grouping by LocationID also makes a group for rows with no LocationID. That group has
         // no matching Locations row, and the inner join drops it along with every non-work
         // location.
         using (var command = DalFactory.GetDbCommand(
            DalFactory.SelectTop(
                 $@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
  SELECT
   LocationID AS id
  ,SUM(Quantity) AS Total
FROM {this.mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME} it
GROUP BY LocationID
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType = {(int)LocationTypes.WorkLocation}
ORDER BY total DESC
", "@numEntries"), this.mDbConnection))
         {
            command.Parameters.Add(
                 DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));

            var returnValues = new List<BarChartEntry>();
            using (var reader = command.ExecuteReader())
            {
               var setMax = false;
               var maxValue = 1;
               while (reader.Read())
               {
                  if (!setMax)
                  {
                     setMax = true;
                     // Same maximum rule as the device ranking: the first row holds the largest
                     // total.
                     maxValue = Convert.ToInt32(reader[2]);
                  }

                  returnValues.Add(new BarChartEntry(
                     Convert.ToInt32(reader[0]),
                     Convert.ToString(reader[1]),
                     Convert.ToInt32(reader[0]),
                     Convert.ToInt32(reader[2]),
                     maxValue,
                     HotLinkTargetTypes.TransactionsPage));
               }
            }

            return returnValues;
         }
      }

      /// <summary>
      ///    Gets the bar chart entries for the dashboard
      /// </summary>
      /// <param name="numEntriesToTake">The number of entries to take from top, to have visibility</param>
      /// <returns>
      ///    The bar chart entries
      /// </returns>
      public List<BarChartEntry> GetTopEmployeesWithIssuedTools(int numEntriesToTake)
      {
         // HomeLocationId is an extra column, so the total sits at reader index 3 rather than 2.
         using (var command = DalFactory.GetDbCommand(
            DalFactory.SelectTop(
                 $@"
   e.Id
  ,e.DisplayName
  ,e.HomeLocationId
  ,rankings.total
FROM (
  SELECT
   EmployeeId AS id
  ,SUM(Quantity) AS Total
FROM {this.mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME} it
GROUP BY EmployeeID
) as rankings
INNER JOIN Employees e ON e.Id = rankings.id
ORDER BY total DESC
", "@numEntries"), this.mDbConnection))
         {
            command.Parameters.Add(
               DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));

            var returnValues = new List<BarChartEntry>();
            using (var reader = command.ExecuteReader())
            {
               var setMax = false;
               var maxValue = 1;
               while (reader.Read())
               {
                  if (!setMax)
                  {
                     setMax = true;
                     // Index 3 is the total, and the first row's total is the largest because of
                     // ORDER BY total DESC.
                     maxValue = Convert.ToInt32(reader[3]);
                  }

                  returnValues.Add(new BarChartEntry(
                     Convert.ToInt32(reader[0]),
                     Convert.ToString(reader[1]),
                     Convert.ToInt32(reader[2]),
                     Convert.ToInt32(reader[3]),
                     maxValue,
                     new List<HotLinkTargetTypes>
                     {
                        HotLinkTargetTypes.EmployeePage,
                        HotLinkTargetTypes.TransactionsPageFilteredOnEmployee
                     }));
               }
            }

            return returnValues;
         }
      }

      /// <summary>
      ///    Gets the device listings for the dashboard, these device listings display how many
      /// alerts exist, if a user should be alerted that a device has managed out of box tools and what that count is,
      /// and also it presents the number of issued tools to user and the employees that have those tools
      /// </summary>
      /// <param name="filterLocationId">The id of the location that is being filtered from in the device list</param>
      /// <returns>
      ///    The list of device status 
      /// </returns>
      public List<DashboardStatusDisplay> GetDeviceStatusList(int filterLocationId)
      {
         // The closure join keeps devices whose inventory location has @filterLocationId as an
         // ancestor. toolAlerts adds the two tool alert subqueries. deviceAlerts counts alerting
         // statuses on the device's own tool, skipping tools that also carry any HideIssuedTool
         // status. Rows are ordered by device alerts first, then tool alerts, issued count and
         // out-of-box count.
         using (var command = DalFactory.GetDbCommand($@"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,loc.LocationType
 ,issuedQuery.issuedCount as issuedCount
 ,issuedQuery.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) + IFNULL(dropOffAlertsToolCount.alertCount, 0) as toolAlerts 
 ,IFNULL(devManagedOutCnt.deviceManagedOutCount, 0) as deviceManagedOut
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,IFNULL(deviceAlertCount.alertCount, 0) as deviceAlerts
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
INNER JOIN LocationsClosure tree ON dev.InventoryLocationID = tree.Descendant
LEFT JOIN ({this.mBasicIssuedToolTempDb.DeviceIssuedCountQuery()}) AS issuedQuery ON issuedQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
({this.mBasicIssuedToolTempDb.DeviceOutOfBoxToolQuery()}) AS outofBoxQuery ON outofBoxQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
({this.mBasicIssuedToolTempDb.DeviceAlertsToolCountQuery()}) AS alertsToolCount ON alertsToolCount.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS deviceManagedOutCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.HideIssuedTool = 1 
GROUP BY dev.InventoryLocationID
) AS devManagedOutCnt ON devManagedOutCnt.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
t.ID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY dev.InventoryLocationID
) AS deviceAlertCount ON deviceAlertCount.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
({this.mBasicIssuedToolTempDb.DeviceDropOffAlertsToolCountQuery()}) AS dropOffAlertsToolCount ON dropOffAlertsToolCount.InventoryLocationID = dev.InventoryLocationID

WHERE loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY deviceAlerts DESC, toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
", this.mDbConnection))
         {
            command.Parameters.Add(
               DalFactory.GetDbParameter("@filterLocationId", SqlDbType.Int, filterLocationId));

            var returnValues = new List<DashboardStatusDisplay>();
            using (var reader = command.ExecuteReader())
            {
               // Reader indexes follow the select list order, so reordering columns in the query
               // shifts every index below. The managed-out count becomes a yes/no flag: any count
               // above 0 gives true.
               while (reader.Read())
               {
                  // Device Type doesn't matter here
                  returnValues.Add(new DashboardStatusDisplay(
                     Convert.ToInt32(reader[0]),
                     Convert.ToString(reader[1]),
                     Convert.ToInt32(reader[3]),
                     Convert.ToInt32(reader[4]),
                     Convert.ToInt32(reader[5]),
                     Convert.ToInt32(reader[6]) > 0,
                     Convert.ToInt32(reader[7]),
                     0,
                     HotLinkTargetTypes.TransactionsPage));
               }
            }

            return returnValues;
         }
      }

      /// <summary>
      ///    Gets the work location listings for the dashboard, these work location listings display how many
      /// alerts exist, and it presents the number of issued tools to user and the employees that have those tools
      /// </summary>
      /// <param name="filterLocationId">The id of the location that is being filtered from in the device list</param>
      /// <returns>
      ///    The list of work location status 
      /// </returns>
      public List<DashboardStatusDisplay> GetWorkLocationStatusList(int filterLocationId)
      {
         // This query uses the system tables, not the filtered ones. Each count subquery starts
         // from Locations with a LEFT JOIN, so every location gets a row. SUM is wrapped in
         // IFNULL, and COUNT(DISTINCT) over only NULLs gives 0, so the issued, employee,
         // out-of-box and device counts are never NULL. The alert subquery uses inner joins and
         // returns rows only for locations with alerts, hence the IFNULL in the outer select.
         // Alerts count status rows, not distinct tools, and skip tools with any HideIssuedTool
         // status.
         using (var command = DalFactory.GetDbCommand($@"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,issuedQuery.issuedCount as issuedCount
 ,issuedEmp.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) as toolAlerts
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,issuedDev.devicesWithIssuedCount as issuedFromDevCount
FROM Locations loc
INNER JOIN LocationsClosure tree ON loc.ID = tree.Descendant
LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {this.mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedQuery ON issuedQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {this.mBasicIssuedToolTempDb.OUTOFBOX_SYSTEM_TEMP_TABLE_NAME} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS outofBoxQuery ON outofBoxQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
FROM Locations loc
LEFT JOIN {this.mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedEmp ON issuedEmp.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.DeviceLocationId) AS devicesWithIssuedCount
FROM Locations loc
LEFT JOIN {this.mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedDev ON issuedDev.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
  ,COUNT(ts.StatusID) AS alertCount
FROM Locations loc 
INNER JOIN {this.mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME} fi ON fi.LocationID = loc.ID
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
GROUP BY loc.ID
) AS alertsToolCount ON alertsToolCount.ID = loc.ID

WHERE loc.LocationType = {(int)LocationTypes.WorkLocation} AND loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
", this.mDbConnection))
         {
            command.Parameters.Add(
               DalFactory.GetDbParameter("@filterLocationId", SqlDbType.Int, filterLocationId));

            var returnValues = new List<DashboardStatusDisplay>();
            using (var reader = command.ExecuteReader())
            {
               while (reader.Read())
               {
                  // Where the device list passes its managed-out flag and a 0, work locations pass
                  // false and the count of devices tools were issued from.
                  returnValues.Add(new DashboardStatusDisplay(
                     Convert.ToInt32(reader[0]),
                     Convert.ToString(reader[1]),
                     Convert.ToInt32(reader[2]),
                     Convert.ToInt32(reader[3]),
                     Convert.ToInt32(reader[4]),
                     false,
                     Convert.ToInt32(reader[5]),
                     Convert.ToInt32(reader[6]),
                     HotLinkTargetTypes.TransactionsPage));
               }
            }

            return returnValues;
         }
      }
   }
}
