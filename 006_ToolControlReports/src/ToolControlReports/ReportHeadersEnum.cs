/*
 * Names every column and group a report tree can hold. A member's name doubles as the SQL alias of
 * its result column. Its type converter is LocalizedEnumConverter, which AbstractReport also uses
 * for report names.
 */
using System.ComponentModel;
using ToolControlSystem.Globalization;

namespace ToolControlReports
{
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ReportHeadersEnum
    {
        /// <summary>
        /// Members are numbered from 0 in order, so TimeStamp is the default value, which a root
        /// node built without arguments carries. Inserting a member renumbers every member after
        /// it.
        /// </summary>
        TimeStamp,
        ToolsIssued,
        MaxIssueQtyExceeded,
        AffectedEmployee,
        LocationName,
        GenericInfo,
        ManufacturersPartNumber,
        Units,
        ForensicModeMessage,
        PocketTolerance,
        UtilityVariableDetail,

        /// <summary>
        /// ToolLocation, DeviceLocation, Tool, ToolParent, DeviceParent and Employee head groups
        /// built by the node classes. None of them has a column in ReportHeader, so they only gate
        /// the columns listed after them.
        /// </summary>
        ToolLocation,
        StorageLocation,
        StorageLocationParent,

        DeviceLocation,
        DeviceLocationName,
        DeviceSerialNumber,
        DeviceContact,
        Drawer,
        Compartment,

        Tool,
        Description,
        SerialNumber,
        ToolCustomerId,
        ToolStatus,
        RFIDTag,
        ToolParent,
        ToolParentSerialNumber,
        ToolParentPartNumber,

        DeviceParent,
        DeviceParentName,
        DeviceParentType,
        DeviceParentSerialNumber,

        Employee,
        EmployeeLastName,
        EmployeeFirstName,
        EmployeeEmail,
        EmployeeCellPhone,

        EmployeePersonalToolOwnerId,
        EmployeePersonalToolOwnerLastName,
        EmployeePersonalToolOwnerFirstName,
        EmployeePersonalToolOwnerBadgeId,
        EmployeePersonalToolOwnerRfidCardId,
        EmployeePersonalToolOwnerBadgeIssueDate,
        EmployeePersonalToolOwnerActive,

        EmployeeTIPOriginatorId,
        EmployeeTIPOriginatorLastName,
        EmployeeTIPOriginatorFirstName,
        EmployeeTIPOriginatorBadgeId,
        EmployeeTIPOriginatorRfidCardId,
        EmployeeTIPOriginatorBadgeIssueDate,
        EmployeeTIPOriginatorActive,

        EmployeeTIPResponsibleId,
        EmployeeTIPResponsibleLastName,
        EmployeeTIPResponsibleFirstName,
        EmployeeTIPResponsibleBadgeId,
        EmployeeTIPResponsibleRfidCardId,
        EmployeeTIPResponsibleBadgeIssueDate,
        EmployeeTIPResponsibleActive,

        List,
        ToolSerialsFilter,
        CheckInLocation,
        LocationList,
        WorkOrder,
        Assembly,
        WorkbenchNon,
        In,
        UnassignedTool,
    }
}
