using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Login
{
    //  How a log in at the device ended, and what the session it starts works on
    public class LogInCompleteData
    {
        public WcfEmployee Employee { get; set; }
        public ConditionCodes Result { get; set; }
        //  logged in although the hardware failed
        public bool HardwareBypassed { get; set; }
        public string SpecialLogData { get; set; }
        public bool AuditMode { get; set; }
        public int? WorkLocationParentId { get; set; }
        public WcfLocation WorkLocation { get; set; }
        public WcfLocationGeneric LocationGeneric { get; set; }
        public string WorkOrder { get; set; }

        public LogInCompleteData Copy()
        {
            return (LogInCompleteData)MemberwiseClone();
        }
    }
}
