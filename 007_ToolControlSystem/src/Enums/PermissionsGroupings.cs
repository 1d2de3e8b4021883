/*
 * Sorts Permissions values into eight named static lists, each gathering the permissions of one
 * area: employees, locations, groups, system settings, device access, tool status, tools and
 * reports. The lists are built once, when the class is first used, and are shared by every caller.
 * Nothing here checks that the lists are disjoint or that together they cover every Permissions
 * value.
 */
using System.Collections.Generic;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// The class is not static but has only static members, so an instance carries no state of its
    /// own.
    /// </summary>
    public class PermissionsGroupings
    {
        /// <summary>
        /// readonly fixes only the reference; a caller can still add or remove entries, and every
        /// other user of the list sees the change.
        /// </summary>
        public static readonly List<Permissions> EmployeeGroupPermissions = new List<Permissions>()
        {
            Permissions.EmployeeInfoView,
            Permissions.EmployeeInfoEdit,
            Permissions.EmployeeAddRemove,
            Permissions.EmployeePhotoEdit,
            Permissions.ContactInfoView,
            Permissions.ContactInfoEdit,
            Permissions.AdminAccessEdit,
            Permissions.BadgeEdit,
            Permissions.TempBadgeEdit,
        };

        /// <summary>
        /// Besides location entries this list holds NotificationsEdit and EmployeeSignatureView, so
        /// those two fall under the location grouping, not the employee one.
        /// </summary>
        public static readonly List<Permissions> LocationGroupPermissions = new List<Permissions>()
        {
            Permissions.LocationInfoView,
            Permissions.LocationWorkMove,
            Permissions.LocationWorkEdit,
            Permissions.LocationWorkIssueTo,
            Permissions.LocationDeviceMove,
            Permissions.LocationDeviceEdit,
            Permissions.LocationDeviceAttendant,
            Permissions.LocationDeviceIssueFrom,
            Permissions.LocationOrgEdit,
            Permissions.LocationEventView,
            Permissions.NotificationsEdit,
            Permissions.EmployeeSignatureView,
        };

        public static readonly List<Permissions> GroupGroupPermissions = new List<Permissions>()
        {
            Permissions.GroupInfoView,
            Permissions.GroupInfoEdit,
            Permissions.GroupAddRemove,
            Permissions.GroupMemberChange,
        };

        /// <summary>
        /// MultiObjectEdit appears here and is also prepended by
        /// PermissionHelpers.GetMultiObjectEditPermissions.
        /// </summary>
        public static readonly List<Permissions> SystemGroupPermissions = new List<Permissions>()
        {
            Permissions.MasterToolsEdit,
            Permissions.TemplateEdit,
            Permissions.VerificationsEdit,
            Permissions.MaintenanceTypeEdit,
            Permissions.UnitsEdit,
            Permissions.ProfilesEdit,
            Permissions.CertificationsEdit,
            Permissions.NetworkSettings,
            Permissions.SystemConfigEdit,
            Permissions.Diagnostics,
            Permissions.AuditTypesEdit,
            Permissions.TrackingBagsEdit,
            Permissions.MultiObjectEdit,
        };

        /// <summary>
        /// With seventeen entries this is the largest grouping, mixing device settings with bypass,
        /// courier and tool-return permissions.
        /// </summary>
        public static readonly List<Permissions> DeviceAccessGroupPermissions = new List<Permissions>()
        {
            Permissions.ToolTrainingDrawer,
            Permissions.ToolTrainingSingle,
            Permissions.DeviceAudit,
            Permissions.DeviceAccess,
            Permissions.DeviceVolume,
            Permissions.DeviceDateTime,
            Permissions.DeviceNetworkSettings,
            Permissions.DeviceScreenCalibration,
            Permissions.DeviceServiceDiagnostics,
            Permissions.DeviceServiceAddRemove,
            Permissions.DeviceITFunctionAccess,
            Permissions.DeviceAccessWithMultipleDeviceIssuedTools,
            Permissions.DeviceBypassBiometricScan,
            Permissions.DeviceBypassSecondBadgeVerify,
            Permissions.ToolReturnDeviceOtherUserToolDrop,
            Permissions.ToolCourier,
            Permissions.DeviceSetup,
        };

        /// <summary>
        /// A single-entry grouping, kept apart from ToolGroupPermissions.
        /// </summary>
        public static readonly List<Permissions> ToolStatusGroupPermissions = new List<Permissions>()
        {
            Permissions.ToolStatusCanChangeForOtherUserIssuedTool,
        };

        /// <summary>
        /// BypassToolStatusIssueLockOut and AdminOverrideToolIssuedState sit here with the tool
        /// info permissions, not in the tool status grouping.
        /// </summary>
        public static readonly List<Permissions> ToolGroupPermissions = new List<Permissions>()
        {
            Permissions.ToolInfoView,
            Permissions.ToolCanEditInfo,
            Permissions.ToolCanChangeHomeLocation,
            Permissions.ToolTolerance,
            Permissions.BypassToolStatusIssueLockOut,
            Permissions.AdminOverrideToolIssuedState,
        };

        /// <summary>
        /// Two entries, for sharing and for scheduling reports.
        /// </summary>
        public static readonly List<Permissions> ReportsGroupPermissions = new List<Permissions>()
        {
            Permissions.ReportsShare,
            Permissions.ScheduleReport,
        };
    }
}
