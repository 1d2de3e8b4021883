/*
 * One event-log row as a data contract. It holds an action and a data type, plus nullable ids that
 * tie the event to tools, locations, employees, groups, a session, a process and a device, with
 * optional free-text Data. LogInfo condenses it into a "Name = value; " line.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the EventLog table
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfEventLog : ILoggable
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }

        /// <summary>
        /// ActionID and DataType are enums, so the log shows their names rather than numbers.
        /// </summary>
        [DataMember]
        public LogActions ActionID { get; set; }

        [DataMember]
        public int? ToolID { get; set; }

        [DataMember]
        public int? Drawer { get; set; }

        [DataMember]
        public int? RoiID { get; set; }

        [DataMember]
        public int? LocationSourceID { get; set; }

        [DataMember]
        public int? LocationDestID { get; set; }

        [DataMember]
        public int? LocationGenericID { get; set; }

        [DataMember]
        public int? ParentAffEmpID { get; set; }

        [DataMember]
        public int? ParentSourceID { get; set; }

        [DataMember]
        public int? ParentDestID { get; set; }

        [DataMember]
        public int? ParentGroupID { get; set; }

        [DataMember]
        public string WorkOrder { get; set; }

        [DataMember]
        public int? EmployeeID { get; set; }

        [DataMember]
        public int? AffectedEmployeeID { get; set; }

        [DataMember]
        public int? GroupID { get; set; }

        /// <summary>
        /// Quantity is a nullable decimal and may be fractional. It is never written to the log.
        /// </summary>
        [DataMember]
        public decimal? Quantity { get; set; }

        [DataMember]
        public EventLogDataTypes DataType { get; set; }

        [DataMember]
        public int? DataIdWas { get; set; }

        [DataMember]
        public int? DataIdIs { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public int? SessionID { get; set; }

        [DataMember]
        public int? ProcessID { get; set; }

        [DataMember]
        public int? DeviceID { get; set; }

        /// <summary>
        /// Always writes ID, EventTime in round-trip "o" format, ActionID and DataType. After that
        /// it writes each of nine listed ids or Data only when it is not null. For example, an
        /// event with only ToolID 5 set ends with "ToolID = 5; ". Drawer, RoiID, LocationGenericID,
        /// the parent ids, WorkOrder, Quantity, SessionID, ProcessID and DeviceID never appear.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(ID)} = {ID}; {nameof(EventTime)} = {EventTime:o}; {nameof(ActionID)} = {ActionID}; {nameof(DataType)} = {DataType}; ");
            if (ToolID != null) info.Append($"{nameof(ToolID)} = {ToolID}; ");
            if (LocationSourceID != null) info.Append($"{nameof(LocationSourceID)} = {LocationSourceID}; ");
            if (LocationDestID != null) info.Append($"{nameof(LocationDestID)} = {LocationDestID}; ");
            if (EmployeeID != null) info.Append($"{nameof(EmployeeID)} = {EmployeeID}; ");
            if (AffectedEmployeeID != null) info.Append($"{nameof(AffectedEmployeeID)} = {AffectedEmployeeID}; ");
            if (GroupID != null) info.Append($"{nameof(GroupID)} = {GroupID}; ");
            if (DataIdWas != null) info.Append($"{nameof(DataIdWas)} = {DataIdWas}; ");
            if (DataIdIs != null) info.Append($"{nameof(DataIdIs)} = {DataIdIs}; ");
            // Data is appended in full, with no length limit.
            if (Data != null) info.Append($"{nameof(Data)} = {Data}; ");
            return info.ToString();
        }
    }
}
