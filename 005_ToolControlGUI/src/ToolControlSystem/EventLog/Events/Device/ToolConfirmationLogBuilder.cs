/*
 * Builds WcfEventLog records for verification steps. Most of them go through Create, which fills
 * in the device, the current employee, the time and the verification id, and sets the home
 * location as both source and destination. CreateIssue then moves the destination to the session's
 * work location, and CreateReturn moves the source to where the tool was issued. Each public
 * method picks one of these builders for its action, and the confirmations also add the second
 * employee. ToolInfoConfirmAccepted builds its record directly, without verification data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    //  Event logs of the verification of a tool's issue or return: the image taken of it, and the verification confirmed or declined
    //  (the verification is the master tool's IssueVerify or ReturnVerify, the second employee the one who confirmed it)
    public static class ToolConfirmationLogBuilder
    {
        public static WcfEventLog ToolIssueVerificationImageCaptured(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            // Image events of an issue carry the session's work location, generic location, work
            // order and parent destination.
            return CreateIssue(info, LogActions.ToolIssueVerificationImageCaptured, timeStamp, toolId, homeLocationId, drawer, verificationId);
        }

        public static WcfEventLog ToolIssueVerificationImageError(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            return CreateIssue(info, LogActions.ToolIssueVerificationImageError, timeStamp, toolId, homeLocationId, drawer, verificationId);
        }

        public static WcfEventLog ToolReturnVerificationImageCaptured(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            // Return image events use plain Create, so both ends stay the home location and no
            // issued-to location or work order is recorded.
            return Create(info, LogActions.ToolReturnVerificationImageCaptured, timeStamp, toolId, homeLocationId, drawer, verificationId);
        }

        public static WcfEventLog ToolReturnVerificationImageError(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            return Create(info, LogActions.ToolReturnVerificationImageError, timeStamp, toolId, homeLocationId, drawer, verificationId);
        }

        public static WcfEventLog ToolIssueVerificationConfirmed(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer,
            int? secondEmployeeId, int? verificationId)
        {
            var log = CreateIssue(info, LogActions.ToolIssueVerificationConfirmed, timeStamp, toolId, homeLocationId, drawer, verificationId);
            // The second employee goes in AffectedEmployeeID, while EmployeeID stays the session's
            // current employee.
            log.AffectedEmployeeID = secondEmployeeId;
            return log;
        }

        public static WcfEventLog ToolIssueVerificationDeclined(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            // A declined issue verification records no second employee.
            return CreateIssue(info, LogActions.ToolIssueVerificationDeclined, timeStamp, toolId, homeLocationId, drawer, verificationId);
        }

        public static WcfEventLog ToolReturnVerificationConfirmed(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer,
            int? issuedToLocationId, int? issuedToGenericId, string workOrder, int? secondEmployeeId, int? workLocationParentId, int? verificationId)
        {
            // A confirmed or declined return takes its issued-to location, generic location, work
            // order and parent from the caller, not from info.
            var log = CreateReturn(info, LogActions.ToolReturnVerificationConfirmed, timeStamp, toolId, homeLocationId, drawer, issuedToLocationId,
                issuedToGenericId, workOrder, workLocationParentId, verificationId);
            log.AffectedEmployeeID = secondEmployeeId;
            return log;
        }

        public static WcfEventLog ToolReturnVerificationDeclined(EventLogInfo info, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer,
            int? issuedToLocationId, int? issuedToGenericId, string workOrder, int? workLocationParentId, int? verificationId)
        {
            return CreateReturn(info, LogActions.ToolReturnVerificationDeclined, timeStamp, toolId, homeLocationId, drawer, issuedToLocationId,
                issuedToGenericId, workOrder, workLocationParentId, verificationId);
        }

        //  The employee confirmed which tool a pocket holds, clearing the tool's need of confirmation (the employee that status named is the affected one);
        //  a tool issued comes from where it was issued to
        public static WcfEventLog ToolInfoConfirmAccepted(EventLogInfo info, DateTime timeStamp, int? employeeId, int toolId, int homeLocationId, int? drawerNumber,
            int? issuedToLocationId, int? issuedToGenericId, string workOrder)
        {
            // This record is built without Create, so it has no data type, no verification id and
            // no ParentSourceID, and its time must be given.
            return new WcfEventLog
            {
                EventTime = timeStamp,
                ActionID = LogActions.ToolInfoConfirmAccepted,
                ToolID = toolId,
                Drawer = drawerNumber,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = issuedToLocationId ?? homeLocationId,
                LocationDestID = homeLocationId,
                ParentDestID = info.DeviceParentLocationId,
                LocationGenericID = issuedToGenericId,
                WorkOrder = workOrder,
                EmployeeID = info.CurrentEmployeeId,
                AffectedEmployeeID = employeeId,
            };
        }

        //  An issue goes from the home location to the work location of the session
        private static WcfEventLog CreateIssue(EventLogInfo info, LogActions action, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            var log = Create(info, action, timeStamp, toolId, homeLocationId, drawer, verificationId);
            // Without a work location the destination stays the home location. The parent
            // destination is overwritten in every case, even with null.
            log.LocationDestID = info.WorkLocation?.Id ?? log.LocationDestID;
            log.LocationGenericID = info.LocationGeneric?.Id;
            log.WorkOrder = info.WorkOrder;
            log.ParentDestID = info.WorkLocationParentId;
            return log;
        }

        //  A return comes from the location the tool was issued to back to its home location
        private static WcfEventLog CreateReturn(EventLogInfo info, LogActions action, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer,
            int? issuedToLocationId, int? issuedToGenericId, string workOrder, int? workLocationParentId, int? verificationId)
        {
            var log = Create(info, action, timeStamp, toolId, homeLocationId, drawer, verificationId);
            // The source becomes null when no issued-to location is given; unlike
            // ToolInfoConfirmAccepted, there is no fallback to the home location.
            log.LocationSourceID = issuedToLocationId;
            log.LocationGenericID = issuedToGenericId;
            log.WorkOrder = workOrder;
            log.ParentSourceID = workLocationParentId;
            return log;
        }

        private static WcfEventLog Create(EventLogInfo info, LogActions action, DateTime? timeStamp, int toolId, int homeLocationId, int? drawer, int? verificationId)
        {
            return new WcfEventLog
            {
                EventTime = timeStamp ?? DateTime.UtcNow,
                ActionID = action,
                ToolID = toolId,
                Drawer = drawer,
                DeviceID = info.DeviceLocationId,
                LocationSourceID = homeLocationId,
                LocationDestID = homeLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                ParentDestID = info.DeviceParentLocationId,
                EmployeeID = info.CurrentEmployeeId,
                DataType = EventLogDataTypes.Verifications,
                DataIdIs = verificationId,
            };
        }
    }
}
