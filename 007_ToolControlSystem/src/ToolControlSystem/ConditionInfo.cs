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

        public ConditionInfo(ConditionCodes condition, ConditionLocations location, Exception exception)
            : this(condition, location, exception == null ? null : $"{exception.GetType().Name}: {exception.Message}")
        {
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
