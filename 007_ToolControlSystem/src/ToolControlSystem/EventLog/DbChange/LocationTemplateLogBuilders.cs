/*
 * Builds WcfEventLog records for location templates, location generics, compartments and pockets.
 * Template and generic records have no place in the location tree, so they are filed under
 * EventLog.ROOT_LOCATION_ID as parent. Compartment and pocket records instead take the parent
 * location of the device or the caller. Each builder calls DbChangeLog.Create and then sets the
 * extra id fields its data type needs on the returned record.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class LocationTemplateLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int templateId, string name)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.LocationTemplateAdded, EventLogDataTypes.LocationTemplates, templateId, EventLog.ROOT_LOCATION_ID, name);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, int templateId, string name)
        {
            return DbChangeLog.Create(time, employeeId, LogActions.LocationTemplateDeleted, EventLogDataTypes.LocationTemplates, templateId, EventLog.ROOT_LOCATION_ID, name);
        }

        /// <summary>
        /// The data text is "WorkOrder" when workOrderEnabled is true and null otherwise. The
        /// template id is the item id, and the generic id goes to LocationGenericID.
        /// </summary>
        public static WcfEventLog GenericAdded(DateTime time, int employeeId, int templateId, int genericId, bool workOrderEnabled)
        {
            var log = DbChangeLog.Create(time, employeeId, LogActions.LocationTemplateGenericAdded, EventLogDataTypes.LocationTemplates, templateId, EventLog.ROOT_LOCATION_ID,
                workOrderEnabled ? "WorkOrder" : null);
            log.LocationGenericID = genericId;
            return log;
        }

        /// <summary>
        /// Records no data text, only the template id as item id and the generic id in
        /// LocationGenericID.
        /// </summary>
        public static WcfEventLog GenericRemoved(DateTime time, int employeeId, int templateId, int genericId)
        {
            var log = DbChangeLog.Create(time, employeeId, LogActions.LocationTemplateGenericRemoved, EventLogDataTypes.LocationTemplates, templateId, EventLog.ROOT_LOCATION_ID);
            log.LocationGenericID = genericId;
            return log;
        }
    }

    /// <summary>
    /// Every generic record uses the generic id both as the item id and as LocationGenericID.
    /// Deactivation and reactivation pass null data.
    /// </summary>
    public static class LocationGenericLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, int genericId, string name)
        {
            return Create(time, employeeId, LogActions.LocationGenericAdded, genericId, name);
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, int genericId, string change)
        {
            return Create(time, employeeId, LogActions.LocationGenericChanged, genericId, change);
        }

        public static WcfEventLog Deactivated(DateTime time, int employeeId, int genericId)
        {
            return Create(time, employeeId, LogActions.LocationGenericDeactivated, genericId, null);
        }

        public static WcfEventLog Reactivated(DateTime time, int employeeId, int genericId)
        {
            return Create(time, employeeId, LogActions.LocationGenericReactivated, genericId, null);
        }

        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, int genericId, string data)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.LocationGenerics, genericId, EventLog.ROOT_LOCATION_ID, data);
            log.LocationGenericID = genericId;
            return log;
        }
    }

    public static class CompartmentLogBuilder
    {
        public static WcfEventLog Added(DateTime time, int employeeId, WcfCompartment compartment, EventLogInfo eventInfo)
        {
            // The data text for an added compartment is its Type value turned into text with
            // ToString.
            return Create(time, employeeId, LogActions.CompartmentAdded, compartment, eventInfo, compartment.Type.ToString());
        }

        public static WcfEventLog Changed(DateTime time, int employeeId, WcfCompartment compartment, EventLogInfo eventInfo, string change)
        {
            return Create(time, employeeId, LogActions.CompartmentChanged, compartment, eventInfo, change);
        }

        public static WcfEventLog Deleted(DateTime time, int employeeId, WcfCompartment compartment, EventLogInfo eventInfo)
        {
            return Create(time, employeeId, LogActions.CompartmentDeleted, compartment, eventInfo, null);
        }

        /// <summary>
        /// compartment and eventInfo are dereferenced without checks, so both must be non-null. The
        /// item id is the compartment number, the location and tool come from the compartment, and
        /// the device ids come from eventInfo.
        /// </summary>
        private static WcfEventLog Create(DateTime time, int employeeId, LogActions action, WcfCompartment compartment, EventLogInfo eventInfo, string data)
        {
            var log = DbChangeLog.Create(time, employeeId, action, EventLogDataTypes.Compartment, compartment.CompartmentNumber, eventInfo.DeviceParentLocationId, data);
            log.LocationSourceID = compartment.LocationID;
            log.DeviceID = eventInfo.DeviceLocationId;
            log.ToolID = compartment.ToolID;
            return log;
        }
    }

    public static class PocketLogBuilder
    {
        /// <summary>
        /// The pocket id is the item id, and LocationSourceID, Drawer and RoiID are copied from the
        /// pocket. toolId is passed separately and may be null.
        /// </summary>
        public static WcfEventLog Changed(DateTime time, int employeeId, WcfPocket pocket, int parentLocationId, int? toolId, string change)
        {
            var log = DbChangeLog.Create(time, employeeId, LogActions.PocketChanged, EventLogDataTypes.Pockets, pocket.ID, parentLocationId,
                change);
            log.LocationSourceID = pocket.LocationID;
            log.Drawer = pocket.Drawer;
            log.RoiID = pocket.ROIID;
            log.ToolID = toolId;
            return log;
        }
    }
}
