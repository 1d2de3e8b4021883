/*
 * Maps a legacy id and serial number to a tool id for transfer, and renders the three values as a
 * semicolon-separated log line; a null SerialNumber prints as nothing after its equals sign.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfLegacyTool
    {
        [DataMember]
        public int LegacyId { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public int ToolId { get; set; }

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(LegacyId)} = {LegacyId}; ");
            logStr.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            logStr.Append($"{nameof(ToolId)} = {ToolId}; ");

            return logStr.ToString();
        }
    }
}
