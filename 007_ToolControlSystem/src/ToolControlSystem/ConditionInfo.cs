using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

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

        public string DevInfo()
        {
            return string.IsNullOrEmpty(Details) ? $"{Condition} @ {Location}" : $"{Condition} @ {Location}: {Details}";
        }
    }
}
