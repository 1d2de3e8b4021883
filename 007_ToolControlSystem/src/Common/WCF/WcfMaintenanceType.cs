/*
 * Describes a maintenance type by id, delete flag and custom text, and draws both its display name
 * and its log line from that text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfMaintenanceType : ILoggable, IScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        /// <summary>
        /// Needs CustomText to be set; LogInfo, unlike this property, skips a null CustomText.
        /// </summary>
        public string DisplayName => CustomText.ToString();

        public string LogInfo()
        {
            StringBuilder logStr = new StringBuilder();

            logStr.Append($"{nameof(Id)} = {Id}; ");
            logStr.Append($"{nameof(Delete)} = {Delete}; ");
            if (CustomText != null) logStr.Append($"CustomText = {CustomText.LogInfo()}; ");

            return logStr.ToString();
        }
    }
}
