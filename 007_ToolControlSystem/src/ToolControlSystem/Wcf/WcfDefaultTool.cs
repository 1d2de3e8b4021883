/*
 * Carries a default tool over WCF: its id, part number, description, issue behavior and the id of
 * its default master tool. The constructor sets all five members. Device updates and part-number
 * sync messages hold it.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public partial class WcfDefaultTool : ILoggable
    {
        public WcfDefaultTool(int id, string partNumber, string description, int masterIdDefault, IssueBehavior issueBehavior)
        {
            Id = id;
            PartNumber = partNumber;
            Description = description;
            MasterIdDefault = masterIdDefault;
            IssueBehavior = issueBehavior;
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Marked as a database foreign key, like the other id links in these contracts.
        /// </summary>
        [DataMember]
        [IsDbForeignKey]
        public int MasterIdDefault { get; set; }

        [DataMember]
        public IssueBehavior IssueBehavior { get; set; }

        /// <summary>
        /// Virtual, so a derived type can append its own members after these five.
        /// </summary>
        public virtual string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(Id)} = {Id}; ");
            info.Append($"{nameof(PartNumber)} = {PartNumber}; ");
            info.Append($"{nameof(Description)} = {Description}; ");
            info.Append($"{nameof(MasterIdDefault)} = {MasterIdDefault}; ");
            info.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            return info.ToString();
        }
    }
}
