/*
 * One reported session, keyed by location, session id and device serial number, with its end time
 * held as text. FilesAvailable lists the archive file types for it, and LogInfo writes only the
 * four key fields.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A session a device reports (Sessions table), and the archive files the service holds for it
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfSession : ILoggable
    {
        /// <summary>
        /// This is the only constructor, and it leaves FilesAvailable null. DataContractSerializer
        /// does not run constructors, so a received object gets its values from the message only.
        /// </summary>
        public WcfSession(int locationId, int sessionId, string serialNumber, string endTimeString)
        {
            LocationID = locationId;
            SessionID = sessionId;
            SerialNumber = serialNumber;
            EndTimeString = endTimeString;
        }

        [DataMember]
        public int LocationID { get; set; }

        [DataMember]
        public int SessionID { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        /// <summary>
        /// The end time stays a string; nothing here parses it.
        /// </summary>
        [DataMember]
        public string EndTimeString { get; set; }

        [DataMember]
        public FileTypes[] FilesAvailable { get; set; }

        public string LogInfo()
        {
            return $"{nameof(LocationID)} = {LocationID}; {nameof(SessionID)} = {SessionID}; {nameof(SerialNumber)} = {SerialNumber}; {nameof(EndTimeString)} = {EndTimeString}; ";
        }
    }
}
