/*
 * Carries a condition code with the location it came from and optional details, serialized as a
 * data contract. It formats the condition for users and for developers.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Globalization;

namespace ToolControlSystem
{
    [DataContract]
    public class ConditionInfo
    {
        public ConditionInfo(ConditionCodes condition, ConditionLocations location, string details = null)
        {
            Condition = condition;
            Location = location;
            Details = details;
        }

        [DataMember]
        public ConditionCodes Condition { get; set; }

        [DataMember]
        public ConditionLocations Location { get; set; }

        [DataMember]
        public string Details { get; set; }

        //  The condition as the user sees it, with the location's number for support
        public string ShortDisplay => $"{LocalizedEnumConverter.GetText(typeof(ConditionCodes), Condition)} ({(int)Location})";

        /// <summary>
        /// Null or empty Details drop the colon part, leaving only Condition @ Location with both
        /// enum names.
        /// </summary>
        public string DevInfo()
        {
            return string.IsNullOrEmpty(Details) ? $"{Condition} @ {Location}" : $"{Condition} @ {Location}: {Details}";
        }
    }
}
