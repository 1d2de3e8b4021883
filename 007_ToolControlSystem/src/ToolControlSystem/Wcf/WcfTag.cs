/*
 * Three contracts for tags: a plain tag row with four optional links, a tracking bag that holds a
 * list of tools in process and is returned from tag lookups, and one tool-in-process row. Each of
 * them logs a short "Name = value; " summary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the Tags table: a tag linked to exactly one tool, location, master tool or tracking bag
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTag : ILoggable
    {
        /// <summary>
        /// Stores every id exactly as given; the caller decides which link is non-null.
        /// </summary>
        public WcfTag(string tag, int? toolId, int? locationId, int? masterToolId, int? trackingId)
        {
            Tag = tag;
            ToolID = toolId;
            LocationID = locationId;
            MasterToolID = masterToolId;
            TrackingID = trackingId;
        }

        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public int? ToolID { get; set; }

        [DataMember]
        public int? LocationID { get; set; }

        [DataMember]
        public int? MasterToolID { get; set; }

        [DataMember]
        public int? TrackingID { get; set; }

        /// <summary>
        /// The tag is always written, and each id only when set. For example, new WcfTag("A1", 7,
        /// null, null, null) logs "Tag = A1; ToolID = 7; ".
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder($"{nameof(Tag)} = {Tag}; ");
            if (ToolID != null) info.Append($"{nameof(ToolID)} = {ToolID}; ");
            if (LocationID != null) info.Append($"{nameof(LocationID)} = {LocationID}; ");
            if (MasterToolID != null) info.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");
            if (TrackingID != null) info.Append($"{nameof(TrackingID)} = {TrackingID}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// A tracking bag (service): a tag that tools in process travel in
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTrackingBag : ITagLookupResult
    {
        public WcfTrackingBag(int id)
        {
            Id = id;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Tag { get; set; }

        /// <summary>
        /// The tools in process that travel in the bag, with their responsible and issued-to employees
        /// </summary>
        [DataMember]
        public List<WcfToolInProcess> ToolsInProcess { get; set; } = new List<WcfToolInProcess>();

        /// <summary>
        /// Counts through null-conditional access, so it returns 0 when the list is null. That can
        /// happen if the list is assigned null, or after deserialization, because
        /// DataContractSerializer skips field initializers.
        /// </summary>
        public int NumberOfToolsInProcess => ToolsInProcess?.Count ?? 0;

        public string LogInfo()
        {
            // Only the bag's id and tag are logged; its tools in process are not.
            return $"{nameof(Id)} = {Id}; {nameof(Tag)} = {Tag}; ";
        }
    }

    /// <summary>
    /// One row of the ToolsInProcess table (service): a tool or personal tool handed in for processing
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfToolInProcess : ILoggable
    {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// ToolID and PersonalToolId are separate nullable links, one for a tool and one for a
        /// personal tool.
        /// </summary>
        [DataMember]
        public int? ToolID { get; set; }

        [DataMember]
        public int? PersonalToolId { get; set; }

        [DataMember]
        public int? TrackingId { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime? EstCompletionTime { get; set; }

        [DataMember]
        public int OriginatorId { get; set; }

        [DataMember]
        public int LocationId { get; set; }

        [DataMember]
        public int RespEmpId { get; set; }

        [DataMember]
        public int? Compartment { get; set; }

        [DataMember]
        public int? DestLocationId { get; set; }

        [DataMember]
        public int? DestEmpId { get; set; }

        [DataMember]
        public string RespEmpDisplayName { get; set; }

        [DataMember]
        public string DestEmpDisplayName { get; set; }

        /// <summary>
        /// A second name for PersonalToolId that reads and writes the same value. It has no
        /// DataMember, so the value is serialized only once.
        /// </summary>
        public int? PersonalToolID
        {
            get { return PersonalToolId; }
            set { PersonalToolId = value; }
        }

        [DataMember]
        public WcfNameId IssuedToEmp { get; set; }

        public string LogInfo()
        {
            // EstCompletionTime, the destination fields, the display names and IssuedToEmp are not
            // logged.
            return $"{nameof(Id)} = {Id}; {nameof(ToolID)} = {ToolID}; {nameof(PersonalToolId)} = {PersonalToolId}; {nameof(TrackingId)} = {TrackingId}; " +
                   $"{nameof(LocationId)} = {LocationId}; {nameof(RespEmpId)} = {RespEmpId}; {nameof(Compartment)} = {Compartment}; ";
        }
    }
}
