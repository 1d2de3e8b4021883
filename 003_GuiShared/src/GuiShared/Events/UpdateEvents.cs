/*
 * Change-notification event types, told apart by payload shape: a single row id, a list of row
 * ids, or, for master tools, a pair of id lists. A publisher picks the event by the kind of row
 * that changed. ToolResponsibilityGuiUpdater, for example, publishes ToolUpdateEvent with the tool
 * ids it updated and again with any affected child tool ids.
 */
using System.Collections.Generic;
using Common.EventAggregator.Events;

namespace GuiShared.Events
{
    //  Published after a change is saved: the id of the changed row, or the ids of the changed rows
    public class AuditTypeUpdateEvent : PubSubEvent<int> { }
    public class CertificationUpdateEvent : PubSubEvent<int> { }
    public class CustomizationUpdateEvent : PubSubEvent<int> { }
    public class DeviceInventorySyncEvent : PubSubEvent<int> { }
    public class DeviceUpdateEvent : PubSubEvent<int> { }
    public class EmployeeUpdateEvent : PubSubEvent<int> { }
    public class GroupUpdateEvent : PubSubEvent<int> { }
    public class InvalidateCachedPocketsForDrawerDataEvent : PubSubEvent<int> { }
    public class LocalFileServerUpdatedEvent : PubSubEvent<int> { }
    public class LocationGenericUpdateEvent : PubSubEvent<int> { }
    public class LocationTreeUpdateEvent : PubSubEvent<int> { }
    public class LocationUpdateEvent : PubSubEvent<int> { }
    public class MaintenanceTypeUpdateEvent : PubSubEvent<int> { }
    public class PocketUpdateEvent : PubSubEvent<int> { }
    public class ProfileUpdateEvent : PubSubEvent<int> { }
    public class ProfilesGrantingUpdateEvent : PubSubEvent<int> { }
    public class ReportUpdateEvent : PubSubEvent<int> { }
    public class ScheduledReportUpdateEvent : PubSubEvent<int> { }
    public class ShiftUpdateEvent : PubSubEvent<int> { }
    public class StatusTypeUpdateEvent : PubSubEvent<int> { }
    public class TemplateUpdateEvent : PubSubEvent<int> { }
    public class ToolMaintenanceUpdateEvent : PubSubEvent<int> { }
    public class UnitUpdateEvent : PubSubEvent<int> { }
    public class UserDefinedFieldUpdateEvent : PubSubEvent<int> { }
    public class VerificationUpdateEvent : PubSubEvent<int> { }
    public class WorkOrderWhiteListUpdatedEvent : PubSubEvent<int> { }

    /// <summary>
    /// List payloads let one publish cover many rows, such as every tool in one responsibility
    /// update.
    /// </summary>
    public class CompartmentUpdateEvent : PubSubEvent<List<int>> { }
    public class DefaultToolUpdateEvent : PubSubEvent<List<int>> { }
    public class MasterMaintenanceUpdateEvent : PubSubEvent<List<int>> { }
    public class ToolUpdateEvent : PubSubEvent<List<int>> { }

    //  The master tools changed, and the tools affected
    public class MasterToolUpdateEvent : PubSubEvent<(List<int>, List<int>)> { }
}
