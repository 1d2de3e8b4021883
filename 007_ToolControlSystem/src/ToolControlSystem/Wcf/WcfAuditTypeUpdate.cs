using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// An audit type to add or change
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAuditTypeUpdate : ILoggable
    {
        [DataMember]
        public WcfAuditType AuditType { get; set; }

        public string LogInfo()
        {
            return AuditType?.LogInfo() ?? string.Empty;
        }
    }
}
