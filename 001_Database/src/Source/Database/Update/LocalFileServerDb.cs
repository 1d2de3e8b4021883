namespace ToolControl.Database.Update
{
   using System;
   using System.Collections.Generic;
   using System.Data;
   using System.Data.Common;
   using ToolControl.Database.ChangeLogging;
   using ToolControlSystem.Enums;
   using ToolControlSystem.EventLog;
   using ToolControlSystem.Interfaces;
   using ToolControlSystem.Wcf;

   /// <summary>
   /// Database for getting local file server
   /// </summary>
   public class LocalFileServerDb : IDbUpdaterFull<WcfLocalFileServer>
   {
      private readonly DbConnection mDbConnection;
      private readonly bool mSuppressLogs;
      private readonly int mResponsibleEmployeeId;
      private readonly DateTime mLogTime;
      private readonly bool mUseIdentityPK;

      /// <summary>
      /// Initializes a new instance of the <see cref="LocalFileServerDb"/> class.
      /// </summary>
      /// <param name="dbConnection"> The database connection </param>
      /// <param name="useIdentityPK"> If the database identity primary key should be used </param>
      public LocalFileServerDb(DbConnection dbConnection, bool useIdentityPK)
      {
         // Without LogInfo no event logs are written, so the employee id of -1 and the default log
         // time are never used.
         this.mSuppressLogs = true;
         this.mResponsibleEmployeeId = -1;
         this.mDbConnection = dbConnection;
         this.mUseIdentityPK = useIdentityPK;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="LocalFileServerDb"/> class.
      /// </summary>
      /// <param name="logInformation"> The log and db information for modifying a value </param>
      public LocalFileServerDb(LogInfo logInformation)
      {
         this.mSuppressLogs = false;
         this.mDbConnection = logInformation.DbConnection;
         this.mResponsibleEmployeeId = logInformation.EmployeeId;
         this.mLogTime = logInformation.LogTime;
         // The logging constructor always lets the database assign IDs.
         this.mUseIdentityPK = true;
      }

      /// <summary>
      ///    Adds a local file server to the database
      /// </summary>
      /// <param name="lfs">Local file server to add</param>
      public void Add(WcfLocalFileServer lfs)
      {
         // With identity keys, the ID column is left out and OUTPUT INSERTED.ID returns the new
         // key; SQL Server requires that clause before VALUES. Otherwise the caller's lfs.Id is
         // inserted as is.
         using (var command = DalFactory.GetDbCommand(
              $@"INSERT INTO LocalFileServers
            (
                {(this.mUseIdentityPK ? string.Empty : "ID, ")}
                ServerPath,
                Notes
            )
            {(this.mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}
            VALUES
            (
                {(this.mUseIdentityPK ? string.Empty : "@id, ")}
                @serverPath,
                @notes
            )", this.mDbConnection))
         {
            // Shared with Update; null notes are stored as an empty string.
            this.AddParameters(command, lfs);

            if (!this.mUseIdentityPK)
            {
               command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, lfs.Id));
               command.ExecuteNonQuery();
            }
            else
            {
               // The cast requires the ID column to be int. The new key is written back onto lfs.
               lfs.Id = (int)command.ExecuteScalar();
            }
         }
      }

      /// <summary>
      ///    Adds a list of local file servers to the database
      /// </summary>
      /// <param name="lfsList">The list of local file servers to add to the database</param>
      public void Add(List<WcfLocalFileServer> lfsList)
      {
         // Column names and order must match LocalFileServers. IDs always come from the objects,
         // whatever mUseIdentityPK is set to, and nothing is written back to the list.
         using (DataTable table = new DataTable())
         {
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("ServerPath", typeof(string));
            table.Columns.Add("Notes", typeof(string));

            for (int i = 0; i < lfsList.Count; i++)
            {
               table.Rows.Add(
                   lfsList[i].Id,
                   lfsList[i].ServerPath,
                   lfsList[i].Notes);
            }

            DalFactory.BulkInsert(this.mDbConnection, "LocalFileServers", table);
         }
      }

      /// <summary>
      ///    Updates a local file server in the database
      /// </summary>
      /// <param name="lfs">Local file server to update</param>
      public void Update(WcfLocalFileServer lfs)
      {
         using (var command = DalFactory.GetDbCommand(
              @"UPDATE LocalFileServers
            SET
                ServerPath = @serverPath,
                Notes = @notes
            WHERE ID = @targetId", this.mDbConnection))
         {
            this.AddParameters(command, lfs);
            command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, lfs.Id));

            // An ID with no matching row changes nothing and raises no error, since the affected
            // count is ignored.
            command.ExecuteNonQuery();
         }
      }

      /// <summary>
      ///    Deletes a local file server from the database
      /// </summary>
      /// <param name="lfs">Local file server to delete</param>
      public void Delete(WcfLocalFileServer lfs)
      {
         using (var command = DalFactory.GetDbCommand(
              @"DELETE FROM LocalFileServers WHERE ID = @targetId", this.mDbConnection))
         {
            command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, lfs.Id));
            command.ExecuteNonQuery();
         }
      }

      /// <summary>
      /// Swaps all the local file servers from an old setting to a new setting for all configurations
      /// </summary>
      /// <param name="oldLocalFileServerId"> The old local file server that is about to be removed </param>
      /// <param name="newLocalFileServerId"> The new local file server that is replacing it </param>
      /// <returns> The list of event logs representing what was changed </returns>
      public List<WcfEventLog> SwapLocalFileServersAllConfigurations(int oldLocalFileServerId, int? newLocalFileServerId)
      {
         List<WcfEventLog> eventLogList;
         int numLocationsAffected;
         // The temp table must exist before the UPDATE, whose OUTPUT clause records the LocationID
         // of every changed config. The event log insert then reads from it, and it is dropped at
         // the end. These steps run in that order and only when logging.
         if (!this.mSuppressLogs)
         {
            using (var command = DalFactory.GetDbCommand(
               DalFactory.CREATE_TEMP_TABLE + @"TempLog ( LocationID  int);",
               this.mDbConnection))
            {
               command.ExecuteNonQuery();
            }
         }

         using (var command = DalFactory.GetDbCommand(
              $@"UPDATE Configs SET LocalFileServerId = @newLFSId
                {(!this.mSuppressLogs ? @"
                OUTPUT DELETED.LocationID LocationID INTO #TempLog
                " : string.Empty)}
                WHERE Configs.LocalFileServerId = @oldLFSId", this.mDbConnection))
         {
            command.Parameters.Add(DalFactory.GetDbParameter("@oldLFSId", SqlDbType.Int, oldLocalFileServerId));
            // A null new id is sent as DBNull, so matching configs lose their local file server.
            command.Parameters.Add(DalFactory.GetDbParameter("@newLFSId", SqlDbType.Int, (object)newLocalFileServerId ?? DBNull.Value));
            // The row count is the number of configs changed; it only sizes the event log list.
            numLocationsAffected = command.ExecuteNonQuery();
         }

         if (!this.mSuppressLogs)
         {
            eventLogList = new List<WcfEventLog>(numLocationsAffected);
            // One event log is written per recorded location. ParentSourceId is the location
            // itself for non-moveable types, otherwise its direct parent from the closure row with
            // Depth 1. Data holds the old path, the change symbol, then the new path, or the empty
            // symbol when there is no new server.
            using (var command = DalFactory.GetDbCommand(
               $@"INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,LocationSourceId
  ,ParentSourceId
  ,DataType
  ,DataIdWas
  ,DataIdIs
  ,Data
)
OUTPUT
  INSERTED.*
SELECT
   @time
  ,@logActionId
  ,@employeeId
  ,loc.Id
  ,CASE
     WHEN {LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc")} THEN loc.Id
     ELSE tree.Ancestor
     END
  ,@dataType
  ,@oldLFSId
  ,@newLFSId
  ,ServersWas.ServerPath + @changeSymbol + COALESCE(ServersIs.ServerPath, @emptySymbol)
FROM #TempLog temp
INNER JOIN Locations loc ON loc.Id = temp.LocationID
LEFT JOIN LocalFileServers ServersWas ON ServersWas.Id = @oldLFSId
LEFT JOIN LocalFileServers ServersIs ON ServersIs.Id = @newLFSId
LEFT JOIN LocationsClosure tree ON tree.Descendant = loc.Id AND tree.Depth = 1", this.mDbConnection))
            {
               command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, this.mLogTime));
               command.Parameters.Add(DalFactory.GetDbParameter("@logActionId", SqlDbType.Int, 4119));
               command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, this.mResponsibleEmployeeId));
               command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, EventLogDataTypes.LocalFileServer));
               command.Parameters.Add(DalFactory.GetDbParameter("@oldLFSId", SqlDbType.Int, oldLocalFileServerId));
               command.Parameters.Add(DalFactory.GetDbParameter("@newLFSId", SqlDbType.Int, (object)newLocalFileServerId ?? DBNull.Value));
               command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
               command.Parameters.Add(DalFactory.GetDbParameter("@emptySymbol", SqlDbType.NVarChar, EventLog.EMPTY_SYMBOL));
               using (var reader = command.ExecuteReader())
               {
                  while (reader.Read())
                  {
                     eventLogList.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                  }
               }
            }
         }
         else
         {
            // With logging suppressed, an empty list is returned.
            eventLogList = new List<WcfEventLog>(0);
         }

         if (!this.mSuppressLogs)
         {
            // Dropping the temp table lets a later call on the same connection create it again.
            using (var command = DalFactory.GetDbCommand("DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;",
               this.mDbConnection))
            {
               command.ExecuteNonQuery();
            }
         }

         return eventLogList;
      }

      /// <summary>
      /// Add Parameters to the Db Command
      /// </summary>
      /// <param name="command"> The command to add the parameters to </param>
      /// <param name="lfs"> The local file server to obtain parameter information from </param>
      private void AddParameters(DbCommand command, WcfLocalFileServer lfs)
      {
         command.Parameters.Add(DalFactory.GetDbParameter("@serverPath", SqlDbType.NVarChar, lfs.ServerPath));
         command.Parameters.Add(DalFactory.GetDbParameter("@notes", SqlDbType.NVarChar, lfs.Notes ?? string.Empty));
      }
   }
}
