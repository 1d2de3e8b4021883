using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    //  The service's contract for the devices and the admin client; the service is a separate server
    [ServiceContract(CallbackContract = typeof(IDeviceServiceCallback))]
    public interface IDeviceService : IDropOffDeviceService
    {
        // connection of a device
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfBasicConnectionInfo Connect(string serialNumber, string softwareVersion);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfBasicConnectionInfo TokenConnect(string token, string serialNumber, string softwareVersion);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string JwtTokenRequest(string serialNumber);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void JwtTokenAuthenticate(string jwtToken);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string StreamTokenRequest();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceInfo GetServiceInfo();

        // what a device sends up
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportEventLog(List<WcfEventLog> eventLogs);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void FileTransferComplete(WcfFileTransferRequest request);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void DeviceUpdate(WcfDeviceUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void BackupDeviceParameters(List<WcfParameter> parameters);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDefaultTool AddDefaultTool(WcfDefaultTool defaultTool);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdatePocket(WcfPocket pocket);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdatePocketSignatures(List<WcfPocketSignature> pocketSignatures);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolUpdate> UpdateTools(List<WcfToolUpdate> toolUpdates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolUpdate GetToolUpdate(int toolId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolResponsibilityUpdateComplete(int toolId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerData(WcfDrawerData drawerData);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerRois(WcfDeviceDrawerSyncInfo drawerSyncInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPocketSyncData> SyncDeviceDrawer(WcfDeviceDrawerSyncInfo drawerSyncInfo, int employeeId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDevicePartNumberSyncInfo> SyncDevicePartNumbers(List<WcfNewToolMasterInfo> localDefaults);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportBatteryStatus(List<WcfBattery> batteries);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportSession(WcfSession session);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfCompartmentUpdate> CompartmentUpdates(List<WcfCompartmentUpdate> updates);

        // changes made at a device or the admin client, answered with the rows as saved
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfAuditTypeUpdate AuditTypeUpdate(WcfAuditTypeUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfFileTransferRequest DeviceFileTransferRequest(WcfFileTransferRequest request, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfEmployeeUpdate> EmployeeUpdates(List<WcfEmployeeUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfGroupUpdate GroupUpdate(WcfGroupUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocationUpdate LocationUpdate(WcfLocationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocationGeneric LocationGenericUpdate(WcfLocationGeneric update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocalFileServer LocalFileServerUpdate(WcfLocalFileServer update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfMasterToolUpdate> MasterToolsUpdate(List<WcfMasterToolUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDefaultTool> DefaultToolsUpdate(List<WcfDefaultTool> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCertification CertificationUpdate(WcfCertification update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfMaintenanceType MaintenanceTypeUpdate(WcfMaintenanceType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfStatusType StatusTypeUpdate(WcfStatusType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfUnit UnitUpdate(WcfUnit update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfUserDefinedField> UserDefinedFieldUpdates(List<WcfUserDefinedField> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfile ProfileUpdate(WcfProfile update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfilesGrantingUpdate ProfilesGrantingUpdate(WcfProfilesGrantingUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfNotificationUpdate NotificationUpdate(WcfNotificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfReport ReportUpdate(WcfReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfScheduledReport ScheduledReportUpdate(WcfScheduledReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfShift ShiftUpdate(WcfShift update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTemplateUpdate TemplateUpdate(WcfTemplateUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfVerificationUpdate VerificationUpdate(WcfVerificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfWorkOrderWhiteListUpdate WorkOrderWhiteListUpdate(WcfWorkOrderWhiteListUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCustomizationUpdate CustomizationUpdate(WcfCustomizationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceParameters ParametersUpdate(WcfServiceParameters update, string smtpPassword, int? employeeIdOverride);

        // changes the admin client makes to the tools and pockets of a device, passed on to the device
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPocket PocketChangeUpdate(WcfPocket update, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolChangeUpdates(List<WcfToolChangeUpdate> updates, int deviceLocationId);

        // a tag the device does not know: the service's tool or tracking bag for it, or null
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        [ServiceKnownType(typeof(WcfToolDisplay))]
        [ServiceKnownType(typeof(WcfTrackingBag))]
        ITagLookupResult TagLookup(string tag);

        // what the history screen shows of an event: its session (with the files kept of it) and the region of the tool in the drawer image
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfSession GetSessionInfo(int deviceId, int sessionId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfRoi GetRoiInfo(int roiId);

        // a tool crib seat: the attendant's log in and out at a device location, an employee's session at the seat
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLoginRequest(int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLogoutRequest();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionStartRequest(int employeeId, WcfLocation workLocation, int? workLocationParentId, WcfLocationGeneric locationGeneric, string workOrder);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionCompleteRequest(string signature);

        // personal tools, the tools' process and delivery steps, and tools moving to another device's responsibility
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPersonalTool GetPersonalTool(int personalToolId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void CompleteToolProcesses(List<int> toolIds, List<int> personalToolIds, bool fromDevice);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void DeliveringTools(List<int> toolIds, List<int> personalToolIds, int courierId, int recipientId, int deliveryLocationId, bool fromDevice);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int targetDeviceLocationId);

        //  The tools confirmed in a tracking bag, those found not in it, and the statuses set on the missing ones
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ConfirmTools(List<int> confirmedToolInProcessIds, List<int> notInBagToolInProcessIds, List<WcfToolStatusUpdate> statusUpdates);

        //  The tracking bag with the tag (null when no bag has it), and the personal tools and tools that travel in a bag
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTrackingBag TrackingBagGet(string tag);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPersonalTool> PersonalToolsGetByTrackingId(int trackingId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolDisplay[] GetToolsByTrackingId(int trackingId);

        //  A tracking bag made for the tag, or the bag with the tag deleted (the service runs TrackingBagUpdater); returns the bag's id
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        int TrackingBagUpdate(string bagTag, bool isDeleting);

        //  A tag scanned for a drop-off: a fault unless it is a tracking bag's tag free to be used
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ValidateAvailableTag(string tag);

        //  Tools and personal tools dropped off into the compartment (in the tagged bag), with the statuses set on them: their tools in process
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> DropOffTools(List<int> toolIds, List<int> personalToolIds, int compartment, List<WcfToolStatusUpdate> statusUpdates, string tag);
    }
}
