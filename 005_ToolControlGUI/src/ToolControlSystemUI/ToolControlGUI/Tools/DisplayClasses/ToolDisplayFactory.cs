/*
 * Builds ToolDisplay view models and picks the concrete subclass from the master tool's issue
 * behavior. The main CreateToolDisplay overload makes that choice. The WcfToolDisplay overload
 * unpacks a service record into the main overload's arguments, wrapping statuses, the issued tool
 * and maintenance rows in their display types, and ToolDisplayGetter uses it for every loaded row.
 * CreateDropOffToolDisplay skips the switch and always yields a drop-off display.
 * CreateNewToolDisplay reads master tool, default tool and location data over one short-lived
 * connection, then builds a display for a tool that has no statuses yet.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public static class ToolDisplayFactory
    {
        /// <summary>
        /// Every branch passes the shared leading arguments through unchanged. The branches differ
        /// only in which of pocket and compartment reach the subclass, so the chosen type decides
        /// which of those two values are kept.
        /// </summary>
        public static ToolDisplay CreateToolDisplay(
            WcfTool tool,
            WcfMasterTool masterTool,
            WcfLocation homeLocation,
            string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses,
            StatusTypeSupportedDevices toolType,
            ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null,
            WcfUnit issueUnit = null,
            IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null,
            WcfPocket pocket = null,
            WcfCompartment compartment = null)
        {
            switch (masterTool.IssueBehavior)
            {
                // Consumables are built without the pocket argument, so any pocket supplied here
                // is dropped.
                case IssueBehavior.Consumable:
                    return new ConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses,
                                                 toolType, toolDisplayCache, issuedToolDisplay, issueUnit,
                                                 toolMaintenances, kitParent, compartment);

                // Partial durable and durable tools share one display type, and both keep pocket
                // and compartment.
                case IssueBehavior.PartialDurable:
                case IssueBehavior.Durable:
                    return new DurableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType,
                                              toolDisplayCache, issuedToolDisplay, issueUnit,
                                              toolMaintenances, kitParent, pocket, compartment);

                // Kits become ToolParentDisplay, which marks itself as a kit and tracks its child
                // tools.
                case IssueBehavior.Kit:
                    return new ToolParentDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses,
                                                 toolType, toolDisplayCache, issuedToolDisplay, issueUnit,
                                                 toolMaintenances, kitParent, pocket, compartment);

                // Returnable tools, like consumables, are built without the pocket.
                case IssueBehavior.Returnable:
                    return new ReturnableConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath,
                                                           toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
                                                           issueUnit, toolMaintenances, kitParent, compartment);

                // Any issue behavior not listed above throws, with the enum name as the message,
                // so a new behavior value needs its own case here.
                default:
                    throw new NotImplementedException(masterTool.IssueBehavior.ToString());
            }
        }

        /// <summary>
        /// Unpacks a service record into the main overload. Null Status or Maintenance collections
        /// stay null rather than becoming empty. The Select projections are lazy, so each wrapper
        /// is created only when the display enumerates them. A toolTypeOverride wins over the
        /// record's SupportedStatusesType. For example, passing ToolDropOffLocation here still
        /// yields the subclass chosen by issue behavior, unlike CreateDropOffToolDisplay.
        /// </summary>
        public static ToolDisplay CreateToolDisplay(WcfToolDisplay toolDisplay,
            ToolDisplayCache toolDisplayCache,
            StatusTypeSupportedDevices? toolTypeOverride = null)
        {
            return CreateToolDisplay(toolDisplay.Tool,
                                     toolDisplay.MasterTool,
                                     toolDisplay.HomeLocation,
                                     toolDisplay.HomeLocationPath,
                                     toolDisplay.Status?.Select(s => new ToolStatusDisplay(s, false)),
                                     toolTypeOverride ?? toolDisplay.SupportedStatusesType,
                                     toolDisplayCache,
                                     toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                                     toolDisplay.IssueUnit,
                                     toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                                     toolDisplay.KitParentDescription,
                                     toolDisplay.Pocket,
                                     toolDisplay.Compartment);
        }

        /// <summary>
        /// Always builds a DropOffToolDisplay whatever the issue behavior, with the status type
        /// fixed to ToolDropOffLocation. The record's own Compartment object is not used; the
        /// caller's optional compartment number takes its place and stays null when omitted.
        /// </summary>
        public static DropOffToolDisplay CreateDropOffToolDisplay(WcfToolDisplay toolDisplay,
            ToolDisplayCache toolDisplayCache, int? compartment = null)
        {
            return new DropOffToolDisplay(toolDisplay.Tool,
                                     toolDisplay.MasterTool,
                                     toolDisplay.HomeLocation,
                                     toolDisplay.HomeLocationPath,
                                     toolDisplay.Status?.Select(s => new ToolStatusDisplay(s, false)),
                                     StatusTypeSupportedDevices.ToolDropOffLocation,
                                     toolDisplayCache,
                                     toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                                     toolDisplay.IssueUnit,
                                     toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                                     toolDisplay.KitParentDescription,
                                     toolDisplay.Pocket,
                                     compartment);
        }

        /// <summary>
        /// Prepares a display for a tool not yet stored, from a master tool id and a home location
        /// id. The out defaultTool is always assigned, falling back to an in-memory placeholder
        /// when no default tool row matches.
        /// </summary>
        public static ToolDisplay CreateNewToolDisplay(DbConnectionStringBuilder dbConnectionString, int masterToolId,
            int homeLocationId, IUserDefinedFieldCacheProvider udfCache, out WcfDefaultTool defaultTool)
        {
            WcfMasterTool masterTool = null;
            WcfLocation homeLocation = null;
            WcfLocation ancestorLocation = null;
            int deviceLocationId = -1;
            ToolDisplayCache toolDisplayCache = null;
            string homeLocationPath;
            // All lookups share this one opened connection, which is disposed before the display
            // is built.
            using (var connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                connection.Open();
                toolDisplayCache = new ToolDisplayCache(connection, udfCache);
                masterTool = new WcfMasterToolGetter(connection, udfCache).GetByPrimaryKey(masterToolId);
                // Default tools are matched on both the part number and the issue behavior of the
                // master tool, so the master tool must be loaded first.
                defaultTool = new WcfDefaultToolGetter(connection).GetByPartNumberAndIssueBehavior(masterTool.PartNumber, masterTool.IssueBehavior);
                homeLocation = new WcfLocationGetter(connection).GetByPrimaryKey(homeLocationId);
                // The device ancestor id is resolved here because both the ancestor record and the
                // location path below depend on it.
                deviceLocationId = new LocationTreeDb(connection).GetDeviceAncestorId(homeLocationId);
                ancestorLocation = new WcfLocationGetter(connection).GetByPrimaryKey(deviceLocationId);
                // The path runs from the home location up to that device ancestor.
                homeLocationPath = new LocationTreeDb(connection).GetLocationPath(homeLocationId, deviceLocationId);
                // With no stored default tool, a placeholder with id -1 copies the part number,
                // description, master id and issue behavior from the master tool.
                if (defaultTool == null)
                {
                    defaultTool = new WcfDefaultTool(-1, masterTool.PartNumber, masterTool.Description, masterTool.Id,
                                                     masterTool.IssueBehavior);
                }
            }

            // The new WcfTool receives the master tool id, the default tool id (-1 for a
            // placeholder), the device ancestor id and the home location id, followed by null and
            // -1. Statuses start as an empty list, not null. The status type comes from the device
            // ancestor's location type, not from the home location's.
            return CreateToolDisplay(
                new WcfTool(masterToolId, defaultTool.Id, deviceLocationId, homeLocationId, null, -1),
                masterTool,
                homeLocation,
                homeLocationPath,
                new List<ToolStatusDisplay>(),
                ancestorLocation.LocationType.GetStatusTypeSupportedDevices(false),
                toolDisplayCache);
        }
    }
}
