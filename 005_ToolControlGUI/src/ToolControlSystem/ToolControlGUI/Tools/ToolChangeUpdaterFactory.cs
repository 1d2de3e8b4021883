using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControl.Database;
using ToolControl.Database.ChangeLogging;
using ToolControl.Database.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools {
    public static class ToolChangeUpdaterFactory {
        /// <summary>
        /// Wraps the single update in a one-item list so both overloads share one updater path.
        /// </summary>
        public static LogInfo ExecuteUpdater(IDisplayManagerInfo info, WcfToolChangeUpdate update, int deviceLocationId, int? localLocationId = null) {
            return GetUpdater(info, new List<WcfToolChangeUpdate> { update }, deviceLocationId, localLocationId).Invoke();
        }
        public static LogInfo ExecuteUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates, int deviceLocationId, int? localLocationId = null) {
            return GetUpdater(info, updates, deviceLocationId, localLocationId).Invoke();
        }

        private static Func<LogInfo> GetUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates, int deviceLocationId, int? localLocationId = null) {
            // A null localLocationId never equals the device location, so the default is the
            // remote updater.
            if (localLocationId==deviceLocationId) {
                // The updater is only created when the returned function is invoked.
                return () => {
                    ToolChangeLocalUpdater updater = new ToolChangeLocalUpdater(updates, info.EventInfo, info.UserDefinedFieldCache);
                    return updater.Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString);
                };
            }
            return () => {
                ToolChangeRemoteUpdater updater = new ToolChangeRemoteUpdater(updates, deviceLocationId);
                return updater.Execute(info);
            };
        }

        /// <summary>
        /// If we deactivate a kit parent, then we need to deactivate the parent's children. Add those tools to the update list.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="updates"></param>
        public static void CheckUpdatesForDeactivatingKitChildren(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates) {
            // An empty list or one with no deactivated children still opens and closes a
            // connection but changes nothing.
            using (DbConnection dbCon = DalFactory.GetDbConnection(info.DbConnectionString)) {
                dbCon.Open();
                WcfToolsParentChildGetter parentChildGetter = new WcfToolsParentChildGetter(dbCon);
                // Parents added by this loop are tracked here by ID, so a second deactivated child
                // of the same parent reuses that entry instead of adding a duplicate.
                Dictionary<int, WcfToolChangeUpdate> addedParents = new Dictionary<int, WcfToolChangeUpdate>();
                // Copy in case we modify the updates collection
                foreach (WcfToolChangeUpdate item in updates.ToList()) {
                    // Is this activating or deactivating a tool?
                    if (item.ToolChange is WcfTool t && t.Deactivated && t.ParentToolID is int parentId) {
                        // Check if this tool's parent is already in the modification list.
                        WcfToolChangeUpdate parent= updates.FirstOrDefault(x=> x.ToolChange?.ID==parentId);
                        // KitTools starts from the parent's existing list when there is one,
                        // otherwise from the database, and the deactivated child is then removed.
                        // Removals therefore add up: with children 11, 12 and 13, deactivating 11
                        // and 12 leaves only 13.
                        if (parent == null && !addedParents.TryGetValue(parentId, out parent)) {
                            // If it's not, add it.
                            parent = new WcfToolChangeUpdate(parentId, null, null, null, null, null, null, null);
                            // Adding to updates is allowed here because the loop walks the ToList
                            // copy.
                            updates.Add(parent);
                            addedParents[parentId] = parent;
                        } else if (parent.ToolChange!=null && parent.ToolChange.Deactivated) {
                            // If the parent has also already been deactivated then we don't need to worry.
                            continue;
                        }
                        // Kit tools will be cleared by return always. We need to add back the children of the deactivated kit parent.
                        parent.KitTools = (parent.KitTools?.ToList() ?? parentChildGetter.FilterByParentId(parentId))
                            .Where(x => x.ChildId != t.ID).ToArray();
                    }
                }
            }
        }
    }
}
