/*
 * Adds the settings of one location to the WcfConfig data contract: flags, timeouts in seconds,
 * alert levels and enum-typed modes, all sent as data members alongside LocationId. GetDefault is
 * the only member with logic. It builds a new WcfConfig for a location id and sets a chosen subset
 * of settings. Every other setting keeps its type's default value.
 */
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The settings of a location (Configs table); Delete removes them so the location inherits its parent's
    /// </summary>
    public partial class WcfConfig
    {
        /// <summary>
        /// Nullable, so a location can be stored with no local file server; GetDefault leaves it
        /// null.
        /// </summary>
        [IsDbForeignKey]
        [DataMember]
        public int? LocalFileServerId { get; set; }

        [DataMember]
        public bool ArchiveImageOpenSaved { get; set; }

        [DataMember]
        public bool ArchiveImageCloseSaved { get; set; }

        [DataMember]
        public bool DualAuditForce { get; set; }

        [DataMember]
        public bool ReturnOthersToolPrompt { get; set; }

        [DataMember]
        public int InactivityTimeoutSeconds { get; set; }

        [DataMember]
        public int DrawerOpenTimeoutSeconds { get; set; }

        /// <summary>
        /// Goes with DrawerOpenTimeoutSeconds, which GetDefault sets to 300 seconds (five minutes);
        /// GetDefault leaves this flag false.
        /// </summary>
        [DataMember]
        public bool LockAtDrawerOpenTimeout { get; set; }

        [DataMember]
        public bool CompleteDrawerOpenForce { get; set; }

        [DataMember]
        public Languages Language { get; set; }

        [DataMember]
        public bool WorkOrderEntryEnabled { get; set; }

        [DataMember]
        public bool VerifyRequires2ndBadge { get; set; }

        [DataMember]
        public bool AuditDrawerConfirm { get; set; }

        [DataMember]
        public bool AuditToolConfirm { get; set; }

        [DataMember]
        public int ArchiveImageQuality { get; set; }

        [DataMember]
        public int LogOutAlertWarning { get; set; }

        [DataMember]
        public int AudioAlertLevel { get; set; }

        [DataMember]
        public bool RequireEmployeeSignature { get; set; }

        [DataMember]
        public IssuedToolLockOutMode IssuedToolLockOut { get; set; }

        [DataMember]
        public int CribSessionTimeoutSeconds { get; set; }

        [DataMember]
        public bool CompleteCribSessionOnBadgeScan { get; set; }

        [DataMember]
        public bool RequireKitLocationInspection { get; set; }

        [DataMember]
        public int AdminSessionTimeoutSeconds { get; set; }

        [DataMember]
        public int PortalSessionTimeoutSeconds { get; set; }

        [DataMember]
        public bool SuppressWorkLocationsPrompt { get; set; }

        [DataMember]
        public bool ToolCribNoAttendantSessions { get; set; }

        [DataMember]
        public bool LockerHubAllowMultiSelectReturn { get; set; }

        [DataMember]
        public ToolScanActionOptions ToolScanActions { get; set; }

        [DataMember]
        public ToolConfirmOptions ToolConfirms { get; set; }

        /// <summary>
        /// Nullable; GetDefault leaves it null.
        /// </summary>
        [DataMember]
        public int? RebootDayTimeMinutes { get; set; }

        [DataMember]
        public WorkOrderUiOptions WorkOrderUiOption { get; set; }

        [DataMember]
        public bool ZoomIdEnabled { get; set; }

        [DataMember]
        public TambourImageModes TambourImage { get; set; }

        /// <summary>
        /// GetDefault leaves it false, so a default config is kept rather than removed.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// The settings a new system gives its top location
        /// </summary>
        public static WcfConfig GetDefault(int locationId)
        {
            // Settings not named here keep their defaults: bools such as DualAuditForce and
            // RequireEmployeeSignature are false, RebootDayTimeMinutes and LocalFileServerId are
            // null, and ToolScanActions, ToolConfirms and WorkOrderUiOption hold their enums' zero
            // value. Session timeouts differ by kind: 600 seconds is ten minutes for a crib
            // session, 1800 seconds is thirty minutes for an admin session, and the portal gets 60
            // seconds.
            return new WcfConfig
            {
                LocationId = locationId,
                ArchiveImageOpenSaved = true,
                ArchiveImageCloseSaved = true,
                InactivityTimeoutSeconds = 60,
                DrawerOpenTimeoutSeconds = 300,
                Language = Languages.English,
                ArchiveImageQuality = 75,
                LogOutAlertWarning = 1,
                AudioAlertLevel = 1,
                IssuedToolLockOut = IssuedToolLockOutMode.Off,
                CribSessionTimeoutSeconds = 600,
                AdminSessionTimeoutSeconds = 1800,
                PortalSessionTimeoutSeconds = 60,
                ZoomIdEnabled = true,
                TambourImage = TambourImageModes.VerifyImageAndDBToolStatus,
            };
        }
    }
}
