/*
 * Keeps a queue of work per device in the PendingUpdates table, one row per combination of type,
 * update id, secondary id, tool and location. Writers upsert: an identical entry only gets a newer
 * TimeUpdated and keeps its ID, so its place in the ID-ordered queue does not change. Readers
 * return entries in ID order and build them with ReadPendingUpdate, and Delete removes an entry by
 * the ID that reader sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static ToolControl.Database.DbAccess;

namespace ToolControl.Database.Update
{
    /// <summary>
    /// Writes the PendingUpdates table: what each device still has to fetch from the service
    /// </summary>
    public class PendingUpdateDb
    {
        private readonly DbConnection mDbConnection;

        public PendingUpdateDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// Queues the update for every device whose location is active
        /// </summary>
        public void UpdateForActiveDevices(WcfPendingUpdate update)
        {
            var devices = Read(mDbConnection, @"SELECT d.InventoryLocationID FROM Devices d
                INNER JOIN Locations l ON l.ID = d.InventoryLocationID WHERE l.Deactivated = 0", dr => Convert.ToInt32(dr[0]));
            foreach (var deviceLocationId in devices)
            {
                // The caller's update object is reused: its LocationId is overwritten for each
                // device and holds the last device's location when the loop ends.
                update.LocationId = deviceLocationId;
                UpdateForDevice(update);
            }
        }

        /// <summary>
        /// Queues the update for the device at update.LocationId; a queued copy only gets the new time
        /// </summary>
        public void UpdateForDevice(WcfPendingUpdate update)
        {
            var keys = new[]
            {
                P("@updateType", SqlDbType.Int, (int)update.UpdateType),
                P("@updateId", SqlDbType.Int, update.UpdateId),
                P("@secondaryId", SqlDbType.Int, update.SecondaryId),
                P("@toolId", SqlDbType.Int, update.ToolId),
                P("@locationId", SqlDbType.Int, update.LocationId),
                P("@timeUpdated", SqlDbType.DateTime, update.TimeUpdated),
            };
            const string match = "UpdateType = @updateType AND UpdateID = @updateId AND SecondaryId = @secondaryId AND ToolID = @toolId AND LocationID = @locationId";
            // NonQuery's result is taken as the count of rows changed, and 0 means no matching
            // entry exists, so a new one is inserted. For example, the same update queued at 10:00
            // and again at 10:05 leaves one row stamped 10:05.
            if (NonQuery(mDbConnection, "UPDATE PendingUpdates SET TimeUpdated = @timeUpdated WHERE " + match, keys) == 0)
            {
                NonQuery(mDbConnection, @"INSERT INTO PendingUpdates (UpdateType, UpdateID, SecondaryId, ToolID, LocationID, TimeUpdated)
                    VALUES (@updateType, @updateId, @secondaryId, @toolId, @locationId, @timeUpdated)",
                    P("@updateType", SqlDbType.Int, (int)update.UpdateType), P("@updateId", SqlDbType.Int, update.UpdateId),
                    P("@secondaryId", SqlDbType.Int, update.SecondaryId), P("@toolId", SqlDbType.Int, update.ToolId),
                    P("@locationId", SqlDbType.Int, update.LocationId), P("@timeUpdated", SqlDbType.DateTime, update.TimeUpdated));
            }
        }

        public void UpdateForDevice(List<WcfPendingUpdate> updates, DateTime timeUpdated)
        {
            foreach (var update in updates)
            {
                // Every update gets the same time, which is written onto the caller's objects.
                update.TimeUpdated = timeUpdated;
                UpdateForDevice(update);
            }
        }

        /// <summary>
        /// The update queued first, which goes to the service first; null when none is queued
        /// </summary>
        public WcfPendingUpdate GetTopPriority()
        {
            // Lowest ID first; the top-one query text comes from DalFactory.SelectTop.
            return Read(mDbConnection, DalFactory.SelectTop("* FROM PendingUpdates ORDER BY ID", "1"), ReadPendingUpdate).FirstOrDefault();
        }

        public List<WcfPendingUpdate> GetAllUpdatesForToolID(int toolId)
        {
            return Read(mDbConnection, "SELECT * FROM PendingUpdates WHERE ToolID = @toolId ORDER BY ID", ReadPendingUpdate, P("@toolId", SqlDbType.Int, toolId));
        }

        public List<WcfPendingUpdate> GetAllOfType(PendingUpdateTypes updateType)
        {
            return Read(mDbConnection, "SELECT * FROM PendingUpdates WHERE UpdateType = @updateType ORDER BY ID", ReadPendingUpdate, P("@updateType", SqlDbType.Int, (int)updateType));
        }

        public void Delete(WcfPendingUpdate update)
        {
            // Matches on the table ID, so the update must come from one of the readers here, which
            // set ID.
            NonQuery(mDbConnection, "DELETE FROM PendingUpdates WHERE ID = @id", P("@id", SqlDbType.Int, update.ID));
        }

        private static WcfPendingUpdate ReadPendingUpdate(DbDataReader dr)
        {
            // Columns are read by name. TimeUpdated is marked Utc to match the DateTime.UtcNow
            // used when queuing, and ID is set after construction because the constructor takes no
            // ID.
            return new WcfPendingUpdate((PendingUpdateTypes)Convert.ToInt32(dr["UpdateType"]), Convert.ToInt32(dr["ToolID"]), Convert.ToInt32(dr["LocationID"]),
                DateTime.SpecifyKind(Convert.ToDateTime(dr["TimeUpdated"]), DateTimeKind.Utc), Convert.ToInt32(dr["UpdateID"]), Convert.ToInt32(dr["SecondaryId"]))
            {
                ID = Convert.ToInt32(dr["ID"])
            };
        }

        public void DeleteAllForToolId(int toolId)
        {
            // Removes every queued entry for the tool, whatever its type or location.
            NonQuery(mDbConnection, "DELETE FROM PendingUpdates WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }
    }
}
