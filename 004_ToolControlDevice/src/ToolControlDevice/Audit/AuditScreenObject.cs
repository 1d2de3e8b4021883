using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Audit
{
    //  One audit type being run and the event logs its confirmations gave
    public class AuditScreenObject
    {
        public WcfAuditType AuditType { get; }
        public List<WcfEventLog> Eventlogs { get; } = new List<WcfEventLog>();

        public AuditScreenObject(WcfAuditType auditType)
        {
            AuditType = auditType;
        }
    }

    //  A confirmation prompt of an audit; Close is true when it closed unanswered
    public interface IAuditConfirmation
    {
        bool CanAssumeConfirm { get; }
        void Start();
        bool Close();
    }

    public static class AuditTypeExtensions
    {
        //  Each tool is confirmed on its own when the audit type confirms all tools
        public static bool IsIndividualToolConfirmation(this WcfAuditType auditType, LocationTypes locationType)
        {
            return auditType.ConfirmationType.HasFlag(AuditConfirmationTypes.ConfirmAll);
        }

        //  Closing the drawer confirms it when the audit type assumes confirmation
        public static bool AssumeConfirmActive(this WcfAuditType auditType, LocationTypes locationType)
        {
            return auditType.AssumeConfirm;
        }
    }
}
