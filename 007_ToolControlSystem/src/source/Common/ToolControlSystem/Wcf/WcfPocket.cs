/*
 * Defines serializable data-contract records for pocket data. WcfPocket holds a pocket's location,
 * drawer, tolerance, ROI and master-tool references, and foam file data. WcfPocketSignature holds
 * a pocket's training type, signature and constants with an update time. WcfPocketSyncData bundles
 * one pocket with one ROI and three local IDs. Each type can format itself as a single log string.
 */
using System;
using System.Diagnostics.Contracts;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Pocket database object, minus Tool.
    /// </summary>
    [Serializable, DataContract]
    public class WcfPocket : ILoggable
    {
        /// <summary>
        /// Pocket ID.
        /// </summary>
        [DataMember, ExcludeFromUpdateTest]
        public int ID { get; set; }

        /// <summary>
        /// Location ID.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int LocationID { get; set; }

        /// <summary>
        /// Drawer number.
        /// </summary>
        [DataMember]
        public int Drawer { get; set; }

        /// <summary>
        /// Tolerance.
        /// </summary>
        [DataMember, IsDbNullable]
        public int? Tolerance { get; set; }

        /// <summary>
        /// ROI ID.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int ROIID { get; set; }

        /// <summary>
        /// ID of the master tool.
        /// </summary>
        [DataMember, IsDbForeignKey]
        public int MasterToolID { get; set; }

        /// <summary>
        /// Foam file part number.
        /// </summary>
        [DataMember]
        public string FoamFilePartNumber { get; set; }

        /// <summary>
        /// Foam file revision.
        /// </summary>
        [DataMember, IsDbNullable]
        public int? FoamFileSNumber
        {
            get; set;
        }

        /// <summary>
        /// Returns a string representation of the object's data.
        /// </summary>
        /// <returns></returns>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(LocationID)} = {this.LocationID}; ");
            sb.Append($"{nameof(Drawer)} = {this.Drawer}; ");
            // Tolerance is left out of the log when null. FoamFileSNumber, also nullable, is
            // always written and prints empty when null.
            if (this.Tolerance != null)
            {
                sb.Append($"{nameof(Tolerance)} = {this.Tolerance.Value}; ");
            }
            sb.Append($"{nameof(ROIID)} = {this.ROIID}; ");
            sb.Append($"{nameof(MasterToolID)} = {this.MasterToolID}; ");
            sb.Append("FoamFilePartNumber = " + this.FoamFilePartNumber + "; ");
            sb.Append($"{nameof(FoamFileSNumber)} = {this.FoamFileSNumber}; ");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Keyed by PocketID, which carries ExcludeFromUpdateTest like the other records' ID fields.
    /// </summary>
    [Serializable, DataContract]
    public class WcfPocketSignature : ILoggable
    {
        [DataMember, ExcludeFromUpdateTest]
        public int PocketID { get; set; }

        [DataMember]
        public DateTime TimeUpdated { get; set; }

        [DataMember]
        public Enums.PocketTrainingTypes TrainingType { get; set; }

        [DataMember]
        public string Signature { get; set; }

        [DataMember]
        public string Constants { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(PocketID)} = {PocketID}; ");
            // The time is converted to local time before formatting, at minute precision. A
            // Local-kind value is unchanged by this conversion, while an Unspecified-kind value is
            // treated as UTC and shifted.
            sb.Append($"{nameof(TimeUpdated)} = {TimeUpdated.ToLocalTime().ToString("yyyy/MM/dd HH:mm")} (local); ");
            sb.Append($"{nameof(TrainingType)} = {TrainingType}; ");
            sb.Append("Signature = " + Signature + "; ");
            sb.Append("Constants = " + Constants + "; ");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Marked only with DataContract, not Serializable, and does not implement ILoggable, though it
    /// has its own LogInfo.
    /// </summary>
    [DataContract]
    public class WcfPocketSyncData
    {
        [DataMember] public WcfPocket Pocket { get; set; }
        [DataMember] public WcfRoi Roi { get; set; }
        /// <summary>
        /// The three local IDs travel next to the objects, separately from the ID fields inside
        /// Pocket and Roi.
        /// </summary>
        [DataMember] public int LocalPocketID { get; set; }
        [DataMember] public int LocalRoiID { get; set; }
        [DataMember] public int LocalToolID { get; set; }

        public string LogInfo()
        {
            var sb = new StringBuilder();
            // The null-conditional operator means a null Pocket or Roi logs as empty text instead
            // of throwing. AppendLine puts each part on its own line.
            sb.AppendLine($"{nameof(Pocket)} (LocalID {LocalPocketID}) = {Pocket?.LogInfo()}; ");
            sb.AppendLine($"{nameof(Roi)} (LocalID {LocalRoiID}) = {Roi?.LogInfo()}; ");
            sb.AppendLine($"{nameof(LocalToolID)} {LocalToolID}; ");
            return sb.ToString();
        }
    }
}
