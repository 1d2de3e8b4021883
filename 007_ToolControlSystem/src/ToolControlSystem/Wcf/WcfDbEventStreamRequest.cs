/*
 * Builds the event-log request a history view sends inside WcfDbStreamRequest.EventData. The three
 * constructors chain. The device constructor calls the forensics one with
 * EventLogDataTypes.Device, and that one calls the location constructor and then sets
 * ForensicsType. So IsForensicsMode is true only for the two forensic forms. Validate reports date
 * problems as user text, and Clone copies a request.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.Wcf
{
    //  The event logs a history view asks the service for (WcfDbStreamRequest.EventData): a location's events in a date range,
    //  or in forensics mode the events of one object (of ForensicsType, or a device's transactions of LogAction)
    [DataContract]
    public class WcfDbEventStreamRequest
    {
        public WcfDbEventStreamRequest(DateTime startTime, DateTime endTime, int locationId, string language, string displayText)
        {
            StartTime = startTime;
            EndTime = endTime;
            // Holds the location id here; the forensic constructors pass their object or device id
            // through this same parameter.
            ObjectID = locationId;
            Language = language;
            DisplayText = displayText;
        }

        /// <summary>
        /// Takes displayText before language, the reverse of the location constructor; the chained
        /// call puts them back in that constructor's order.
        /// </summary>
        public WcfDbEventStreamRequest(DateTime startTime, DateTime endTime, EventLogDataTypes forensicsType, int objectId, string displayText, string language)
            : this(startTime, endTime, objectId, language, displayText)
        {
            ForensicsType = forensicsType;
        }

        public WcfDbEventStreamRequest(DateTime startTime, DateTime endTime, int deviceId, int additionalId, int thirdId, LogActions logAction, string displayText, string language)
            : this(startTime, endTime, EventLogDataTypes.Device, deviceId, displayText, language)
        {
            // AdditionalId, ThirdId and LogAction are set only here; the other forms leave them 0,
            // 0 and null.
            AdditionalId = additionalId;
            ThirdId = thirdId;
            LogAction = logAction;
        }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public int ObjectID { get; set; }

        [DataMember]
        public EventLogDataTypes? ForensicsType { get; set; }

        [DataMember]
        public int AdditionalId { get; set; }

        [DataMember]
        public int ThirdId { get; set; }

        [DataMember]
        public LogActions? LogAction { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string DisplayText { get; set; }

        public bool IsForensicsMode => ForensicsType.HasValue;

        public WcfDbEventStreamRequest Clone()
        {
            // A shallow copy is enough: every member is a value type or an immutable string, so
            // the copy shares nothing mutable with the original.
            return (WcfDbEventStreamRequest)MemberwiseClone();
        }

        //  What keeps the request from being asked for, as text for the user
        public List<string> Validate()
        {
            var issues = new List<string>();
            // Equal start and end times pass; an empty list means the request is valid.
            if (EndTime < StartTime)
            {
                issues.Add(GUIStrings.EndDateBeforeStartDate);
            }
            return issues;
        }

        public string LogInfo()
        {
            // The "o" format logs both times in round-trip ISO 8601 form, including their
            // DateTimeKind.
            return $"{nameof(StartTime)} = {StartTime:o}; {nameof(EndTime)} = {EndTime:o}; {nameof(ObjectID)} = {ObjectID}; {nameof(ForensicsType)} = {ForensicsType}; " +
                   $"{nameof(AdditionalId)} = {AdditionalId}; {nameof(ThirdId)} = {ThirdId}; {nameof(LogAction)} = {LogAction}; {nameof(Language)} = {Language}; {nameof(DisplayText)} = {DisplayText}; ";
        }
    }
}
