/*
 * Carries one audit type between the service and devices as a data contract, and shows it on
 * screen by its Name.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// One row of the AuditTypes table with its text
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfAuditType : ILoggable, IScreenObject
    {
        [DataMember]
        [ExcludeFromUpdateTest]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public AuditConfirmationTypes ConfirmationType { get; set; }

        [DataMember]
        public AuditToolTypes ToolType { get; set; }

        [DataMember]
        public bool DualUser { get; set; }

        [DataMember]
        public bool AssumeConfirm { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        /// <summary>
        /// IScreenObject's display text is the Name itself, so screens show null while Name is
        /// unset.
        /// </summary>
        public string DisplayName => Name;

        public string LogInfo()
        {
            // Every entry ends with "; ", the last one included, and CustomText is left out of the
            // log.
            return $"{nameof(Id)} = {Id}; {nameof(Name)} = {Name}; {nameof(ConfirmationType)} = {ConfirmationType}; {nameof(ToolType)} = {ToolType}; " +
                   $"{nameof(DualUser)} = {DualUser}; {nameof(AssumeConfirm)} = {AssumeConfirm}; ";
        }
    }
}
