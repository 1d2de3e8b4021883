using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Common;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControl.Database.UpdateManagers
{
    /// <summary>
    /// Rebuilds the pocket layout of one drawer at one device location from the synced data: tools
    /// in the drawer are detached, pallets cleared, pockets added, updated or deleted to match,
    /// tools reattached, then pallets reinserted.
    /// </summary>
    public class DeviceDrawerSyncUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceDrawerSyncDbUpdater;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();
        private readonly WcfDeviceDrawerSyncInfo mUpdate;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Constructor of the DeviceDrawerSyncUpdater
        /// </summary>
        /// <param name="update"> The update to be performed on the pockets table </param>
        /// <param name="isServiceDb">If true, the update is being performed on the Service database and the local ids will be changed </param>
        public DeviceDrawerSyncUpdater(WcfDeviceDrawerSyncInfo update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        /// <summary>
        /// No previous state is kept for this updater
        /// </summary>
        public string GetPreviousInfo()
        {
            // No state is read before the update, so there is nothing to report here.
            return string.Empty;
        }

        /// <summary>
        /// Gets a nice log version of the update we are performing
        /// </summary>
        public string GetUpdateInfo()
        {
            // Returns the text "null" when no update was supplied, so logging never fails on a
            // missing update.
            return mUpdate?.LogInfo() ?? "null";
        }

        /// <summary>
        /// Get the type of this update, useful for logging
        /// </summary>
        public string GetUpdateType()
        {
            return "DeviceDrawerSyncUpdater";
        }

        /// <summary>
        /// NA to this updater
        /// </summary>
        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // This updater records no event log entries.
            return new List<WcfEventLog>();
        }

        /// <summary>
        /// Manages the update of the Device Drawer Sync
        /// </summary>
        /// <param name="logInfo">Information about the update to be made</param>
        public void ManageUpdate(LogInfo logInfo)
        {
            // Detach every tool in this drawer first, so no tool still points at a pocket that may
            // be deleted below; tools listed in PocketInfo are reattached inside the loop.
            using (DbCommand comm = DalFactory.GetDbCommand(
                @"UPDATE Tools SET PocketID = NULL
                WHERE ID IN (
                    SELECT t2.ID FROM Tools t2
                    INNER JOIN Pockets p ON t2.PocketID = p.ID
                    WHERE p.LocationID = @targetLocationID AND p.Drawer = @targetDrawer
                )", logInfo.DbConnection))
            {
                comm.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", SqlDbType.Int, mUpdate.DeviceLocationID));
                comm.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", SqlDbType.Int, mUpdate.Drawer));
                comm.ExecuteNonQuery();
            }

            // Pallets in the drawer are removed here and reinserted from PalletInfo at the end, so
            // they are cleared before any pocket they reference is deleted.
            using (DbCommand comm = DalFactory.GetDbCommand(
                @"DELETE FROM Pallets
            WHERE PalletPocketID IN (
            SELECT PalletPocketID FROM Pallets pall
            INNER JOIN Pockets pock ON pock.ID = pall.PalletPocketID
            WHERE pock.LocationID = @targetLocationID AND pock.Drawer = @targetDrawer)", logInfo.DbConnection))
            {
                comm.Parameters.Add(DalFactory.GetDbParameter("@targetLocationID", SqlDbType.Int, mUpdate.DeviceLocationID));
                comm.Parameters.Add(DalFactory.GetDbParameter("@targetDrawer", SqlDbType.Int, mUpdate.Drawer));
                comm.ExecuteNonQuery();
            }

            WcfRoiGetter roiGetter = new WcfRoiGetter(logInfo.DbConnection);
            RoiDb roiDb = new RoiDb(logInfo.DbConnection, mIsServiceDb);

            PocketsDb pocketsDb = new PocketsDb(logInfo.DbConnection, mIsServiceDb);
            WcfPocketGetter pocketGetter = new WcfPocketGetter(logInfo.DbConnection);

            // Snapshot of the pockets already stored for this drawer; each matched pocket is
            // removed from the list so that only the unmatched ones remain for deletion
            // afterwards.
            List<WcfPocket> existingPockets = pocketGetter.FilterByDrawerAndDeviceLocation(mUpdate.Drawer, mUpdate.DeviceLocationID);

            foreach (WcfPocketSyncData pocketInfo in mUpdate.PocketInfo)
            {
                if (roiGetter.GetByPrimaryKey(pocketInfo.LocalRoiID) == null) // If the roi does not exist locally for the pocket we need to add it
                {
                    roiDb.Add(pocketInfo.Roi);
                    // Read after Add so the pocket refers to the roi ID as stored; when the roi
                    // already exists, ROIID is kept as sent.
                    pocketInfo.Pocket.ROIID = pocketInfo.Roi.ID;
                }

                // Matching is done on LocalPocketID against the stored pocket IDs.
                WcfPocket existingPocket = existingPockets.FirstOrDefault(edp => edp.ID == pocketInfo.LocalPocketID);
                if (existingPocket == null) // If the pocket does not exist locally for the pocket sync we need to add it
                {
                    pocketsDb.Add(pocketInfo.Pocket);
                    // If we are performing the update on the server db we must change the local ids in the update message since the server message uses its own local ids for reference
                    if (mUpdate.PalletInfo != null && mIsServiceDb)
                    {
                        foreach (WcfPallet palletInfo in mUpdate.PalletInfo)
                        {
                            // PalletPocketID and ToolPocketID are checked independently, because
                            // one pallet can reference the same pocket in both fields.
                            if (palletInfo.PalletPocketID == pocketInfo.LocalPocketID)
                            {
                                palletInfo.PalletPocketID = pocketInfo.Pocket.ID;
                            }
                            if (palletInfo.ToolPocketID == pocketInfo.LocalPocketID)
                            {
                                palletInfo.ToolPocketID = pocketInfo.Pocket.ID;
                            }
                        }
                    }
                }
                else
                {
                    pocketsDb.Update(pocketInfo.Pocket);
                    existingPockets.Remove(existingPocket);
                }

                // Set the pocket for the tool to the new pocket
                using (DbCommand comm = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = @newPocketId WHERE ID = @targetId", logInfo.DbConnection))
                {
                    // Uses Pocket.ID after Add or Update, so on the service database the tool gets
                    // the ID the pocket was stored under.
                    comm.Parameters.Add(DalFactory.GetDbParameter("@newPocketId", SqlDbType.Int, pocketInfo.Pocket.ID));
                    comm.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, pocketInfo.LocalToolID));
                    comm.ExecuteNonQuery();
                }
            }

            // The rest of the pockets in this list should be deleted
            foreach (WcfPocket pocket in existingPockets)
            {
                // Nothing in the drawer refers to these pockets any more, since their tools were
                // detached and their pallets removed above.
                pocketsDb.Delete(pocket.ID);
            }

            // Next insert the pallets
            if (mUpdate.PalletInfo != null)
            {
                // Pallets are inserted only after every pocket exists and every pallet pocket ID
                // has been remapped in the loop.
                PalletsDb palletsDb = new PalletsDb(logInfo.DbConnection);
                foreach (WcfPallet palletInfo in mUpdate.PalletInfo)
                {
                    palletsDb.Add(palletInfo);
                }
            }

            // Only the service database logs the synced contents, one line per pocket and pallet,
            // or "No pockets" when PocketInfo is empty.
            if (mIsServiceDb)
            {
                StringBuilder text = new StringBuilder();
                if (mUpdate.PocketInfo.Count == 0)
                {
                    text.AppendLine("No pockets");
                }
                else
                {
                    foreach (WcfPocketSyncData pocketInfo in mUpdate.PocketInfo)
                    {
                        text.AppendLine(pocketInfo.LogInfo());
                    }
                }
                if (mUpdate.PalletInfo != null)
                {
                    foreach (WcfPallet palletInfo in mUpdate.PalletInfo)
                    {
                        text.AppendLine(palletInfo.LogInfo());
                    }
                }
                Log.Write(text);
            }
        }

        /// <summary>
        /// NA to this updater
        /// </summary>
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }
    }
}
