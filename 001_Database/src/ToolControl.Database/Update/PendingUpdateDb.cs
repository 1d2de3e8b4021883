using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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
                update.TimeUpdated = timeUpdated;
                UpdateForDevice(update);
            }
        }

        public void DeleteAllForToolId(int toolId)
        {
            NonQuery(mDbConnection, "DELETE FROM PendingUpdates WHERE ToolID = @toolId", P("@toolId", SqlDbType.Int, toolId));
        }
    }
}
