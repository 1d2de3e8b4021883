/*
 * Each public call opens its own database connection. SetStatus compares the wanted state with the
 * stored row, so only real changes count. A change queues one pending update for the tool on the
 * same connection, and the tool id is published once that connection is closed. Change applies
 * several statuses but queues and publishes at most once.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    //  The statuses of the device's own tool (its ToolStatus rows): set or cleared, queued for the service (TOOL_STATUS)
    //  and announced to the screens (ToolUpdateEvent)
    public static class DeviceStatusHelper
    {
        //  onlyUpdateDb: neither queued nor announced; saveToDB false: the row is left as it is;
        //  updateTimeSent: a status already set is stamped with the time again and sent once more
        public static void UpdateDeviceStatusState(bool setStatusActive, ToolStatuses status, IDeviceInfoBase info, int toolId,
            bool onlyUpdateDb = false, bool saveToDB = true, bool updateTimeSent = false)
        {
            bool changed;
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                // Changed follows SetStatus's decision even when saveToDB is false. Such a call
                // still queues and publishes without touching the row.
                changed = SetStatus(dbConnection, toolId, status, setStatusActive, saveToDB, updateTimeSent);
                if (changed && !onlyUpdateDb)
                {
                    // The queued update uses the device's own location id.
                    QueueForService(dbConnection, info.DeviceLocation.Id, toolId);
                }
            }
            if (changed && !onlyUpdateDb)
            {
                // Published only after the using block has closed the connection.
                info.EventManager.GetEvent<Events.ToolUpdateEvent>().Publish(new List<int> { toolId });
            }
        }

        public static bool HasStatus(IDeviceInfoBase info, int toolId, ToolStatuses status)
        {
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                // A row found means the status is set on the tool.
                return new WcfToolStatusGetter(dbConnection).GetByToolIdAndStatusId(toolId, (int)status) != null;
            }
        }

        //  Clears the statuses of fromStatusStates that toStatusStates does not hold, and sets those of toStatusStates (either may be null)
        public static void Change(IDeviceInfoBase info, int deviceLocationId, int? toolId, List<ToolStatuses> fromStatusStates, List<ToolStatuses> toStatusStates)
        {
            if (toolId == null)
            {
                // A missing tool id does nothing, and no connection is opened.
                return;
            }
            var toStatuses = toStatusStates ?? new List<ToolStatuses>();
            var changed = false;
            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                // Except also removes duplicates. For example, from {A, B} to {B, C} clears A and
                // then sets B and C; B is already set, so setting it is no change.
                foreach (var status in (fromStatusStates ?? new List<ToolStatuses>()).Except(toStatuses))
                {
                    changed |= SetStatus(dbConnection, toolId.Value, status, false, true, false);
                }
                foreach (var status in toStatuses)
                {
                    // A status listed twice in toStatuses is set once; the second pass finds the
                    // row and returns false.
                    changed |= SetStatus(dbConnection, toolId.Value, status, true, true, false);
                }
                if (changed)
                {
                    QueueForService(dbConnection, deviceLocationId, toolId.Value);
                }
            }
            if (changed)
            {
                info.EventManager.GetEvent<Events.ToolUpdateEvent>().Publish(new List<int> { toolId.Value });
            }
        }

        private static bool SetStatus(DbConnection dbConnection, int toolId, ToolStatuses status, bool setStatusActive, bool saveToDB, bool updateTimeSent)
        {
            var current = new WcfToolStatusGetter(dbConnection).GetByToolIdAndStatusId(toolId, (int)status);
            // Already in the wanted state returns false, unless a set asks for updateTimeSent. For
            // example, an existing row with updateTimeSent is replaced below and counts as a
            // change, while clearing a missing row does nothing.
            if ((current != null) == setStatusActive && !(setStatusActive && updateTimeSent))
            {
                return false;
            }
            if (saveToDB)
            {
                var statusDb = new ToolStatusDb(dbConnection);
                var row = new WcfToolStatus { ToolID = toolId, StatusID = (int)status, DateApplied = DateTime.UtcNow };
                if (current != null)
                {
                    // The existing row goes before the new one is added, so setting again replaces
                    // it with a fresh DateApplied.
                    statusDb.Delete(row);
                }
                if (setStatusActive)
                {
                    statusDb.Add(row);
                }
            }
            return true;
        }

        private static void QueueForService(DbConnection dbConnection, int deviceLocationId, int toolId)
        {
            // Records a TOOL_STATUS pending update for this tool and location, stamped with the
            // current UTC time.
            new PendingUpdateDb(dbConnection).UpdateForDevice(new WcfPendingUpdate
            {
                UpdateType = PendingUpdateTypes.TOOL_STATUS,
                ToolId = toolId,
                LocationId = deviceLocationId,
                TimeUpdated = DateTime.UtcNow
            });
        }
    }
}
