using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A file to move between a device and the service (FileTransferRequests table)
    /// </summary>
    public partial class WcfFileTransferRequest : ILoggable
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public bool DownloadFromService { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        /// <summary>
        /// A request for a range of logs must not end before it starts
        /// </summary>
        /// <exception cref="ToolControlValidationException">The range is reversed</exception>
        public void Validate()
        {
            if (Type == FileTypes.AllLogs && EndTime < StartTime)
            {
                throw new ToolControlValidationException(ConditionLocations.FileTransferRequestUpdater, new List<ValidationError>
                {
                    new ValidationError(TypeIndex, ValidationErrorTypes.IllegalValue, FieldTypes.Time, EndTime.ToString("o"))
                });
            }
        }

        public string LogInfo()
        {
            return $"{nameof(Type)} = {Type}; {nameof(TypeIndex)} = {TypeIndex}; {nameof(FileName)} = {FileName}; {nameof(SerialNumber)} = {SerialNumber}; " +
                   $"{nameof(DownloadFromService)} = {DownloadFromService}; {nameof(StartTime)} = {StartTime:o}; {nameof(EndTime)} = {EndTime:o}; ";
        }
    }
}
