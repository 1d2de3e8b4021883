/*
 * Groups a device's own parameters as plain properties; unlike the types beside it, it carries no
 * DataContract or Serializable attribute and no LogInfo.
 */
using ToolControlSystem.DisplayClasses;

namespace ToolControlSystem.Wcf
{
    //  The device's own parameters (the device's rows of the Parameters table)
    public class WcfDeviceParameters
    {
        public string SerialNumber { get; set; }
        public string DeviceTokenString { get; set; }
        public bool Locked { get; set; }
        public bool SecurityCamerasEnabled { get; set; }
        /// <summary>
        /// Starts as a ServiceConnectionParameters built from null, 0 and false, so on a new
        /// instance this property is not null; every other reference-type property starts null.
        /// </summary>
        public ServiceConnectionParameters ServiceConnectionParams { get; set; } = new ServiceConnectionParameters(null, 0, false);
        public NameId PrinterLabel { get; set; }
        public NameId PrinterReceipt { get; set; }
        public int? ResumeJoinServiceCredentialType { get; set; }
        public string ResumeJoinServiceToken { get; set; }
        public string ResumeJoinServiceToken2 { get; set; }
        public ToolControlSystem.Enums.DeviceHardwareTypes HardwareConfig { get; set; }
        public int LockDelayCount { get; set; }
        public int UnlockDelayCount { get; set; }
        public bool HasLockerHub { get; set; }
        public int RfidReadTimeMilliSecs { get; set; }
        public string RfidReaderConfig { get; set; }
        public int RechargeableHardwareConfig { get; set; }
        public WcfServiceParameters ServiceParameters { get; set; }
        public int? SecondaryBadgeReaderDeviceID { get; set; }
    }
}
