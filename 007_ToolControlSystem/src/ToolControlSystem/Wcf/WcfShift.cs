using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A work shift (Shifts table): its times in minutes of the day and the days it runs (DayCode, one bit per day)
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfShift : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int StartTime { get; set; }

        [DataMember]
        public int EndTime { get; set; }

        [DataMember]
        public int DayCode { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Id)} = {Id}; {nameof(Name)} = {Name}; {nameof(StartTime)} = {StartTime}; {nameof(EndTime)} = {EndTime}; {nameof(DayCode)} = {DayCode}; {nameof(Delete)} = {Delete}; ";
        }
    }
}
