/*
 * Names the kind of data an event log entry concerns, numbered implicitly from Empty = 0 to
 * InventoryLocations = 33, with singular and None aliases at the end.
 */
using System;
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    [TypeConverterAttribute(typeof(LocalizedEnumConverter))]
    public enum EventLogDataTypes
    {
        Empty = 0,
        MasterTools_Certifications, 
        Groups,
        LocalFileServers,
        Locations, 
        LocationTemplates, 
        MaintenanceTypes,
        MasterTools,
        Notifications,
        Profiles, 
        Reports,
        ScheduledReports,
        Shifts,
        StatusTypes,
        LocationGenerics,
        Certifications,
        Tools, 
        Units,
        Verifications,
        Employees,
        /// <summary>
        /// Stays in place at 20 because removing it would renumber Pockets and every later member;
        /// references to it raise an Obsolete warning.
        /// </summary>
        [Obsolete("Obsoleted in version 9.2.0.0")]
        IssuedTools,
        Pockets,
        AuditType,
        TrackingBag,
        PersonalTool,
        Customizations,
        UserScanSources,
        ImageTriggerEvent,
        UserDefinedFieldTarget,
        Compartment,
        Transaction,
        Posting,
        Device,
        InventoryLocations,
        /// <summary>
        /// Aliases add no values: Tool equals Tools (16) and None equals Empty (0).
        /// </summary>
        Tool = Tools,
        MasterTool = MasterTools,
        Employee = Employees,
        LocalFileServer = LocalFileServers,
        None = Empty,
    }
}
