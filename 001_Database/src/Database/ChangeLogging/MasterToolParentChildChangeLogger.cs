/*
 * Produces log entries for a parent/child master tool link, identified by parent id, child id and
 * LocationGenericsId, covering creation of the link and changes to its min and reload quantities.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;

namespace ToolControl.Database.ChangeLogging
{
    public static class MasterToolParentChildChangeLogger
    {
        /// <summary>
        /// Logs changes for MasterToolParentChild objects
        /// </summary>
        /// <param name="update">WcfMasterToolParentChild being updated</param>
        /// <param name="old">WcfMasterToolParentChild to update</param>
        /// <param name="info">LogInfo</param>
        /// <returns>List<WcfEventLog></returns>
        public static List<WcfEventLog> LogChanges(this WcfMasterToolParentChild update, WcfMasterToolParentChild old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();

            // For a new link the Added entry is written, then old is replaced by a baseline built
            // from the same three keys and the fixed constructor values 1 and null, so only
            // quantities differing from that baseline produce change entries.
            if (old == null)
            {
                //we will always get an Add log for one that did not exist
                logs.Add(MasterToolParentChildLogBuilder.Added(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId));

                old = new WcfMasterToolParentChild(update.ParentId, update.ChildId, update.LocationGenericsId, 1, null);
            }
            // Each quantity entry carries a localized label and both old and new values; the two
            // checks are independent, so one update can yield both entries.
            if (old.MinQuantity != update.MinQuantity)
            {
                logs.Add(MasterToolParentChildLogBuilder.MinQuantityChanged(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId
                    , GUIStrings.MinQuantity, old.MinQuantity, update.MinQuantity));
            }
            if (old.ReloadQuantity != update.ReloadQuantity)
            {
                logs.Add(MasterToolParentChildLogBuilder.ReloadQuantityChanged(info.LogTime, info.EmployeeId, update.ParentId, update.ChildId, update.LocationGenericsId
                    , GUIStrings.ReloadQuantity, old.ReloadQuantity, update.ReloadQuantity));
            }
            
            return logs;
        }
    }
}
