using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A saved screen layout (Customizations table), owned by an employee or shared when OwnerId is null
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCustomization : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public CustomizationTypes CustomizationType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int? OwnerId { get; set; }

        [DataMember]
        public string SerializedData { get; set; }

        public string LogInfo()
        {
            return $"{nameof(ID)} = {ID}; {nameof(CustomizationType)} = {CustomizationType}; {nameof(Name)} = {Name}; {nameof(OwnerId)} = {OwnerId}; {nameof(SerializedData)} Length = {SerializedData?.Length}; ";
        }
    }

    /// <summary>
    /// A customization to write, and whose default it is: one employee's or location's (the service), or every
    /// employee's and location's that use it (a local database)
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCustomizationUpdate : ILoggable
    {
        [DataMember]
        public WcfCustomization Customization { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public int? LocationId { get; set; }

        [DataMember]
        public bool IsSetDefault { get; set; }

        [DataMember]
        public List<int> EmployeeIds { get; set; }

        [DataMember]
        public List<int> LocationIds { get; set; }

        public string LogInfo()
        {
            return $"{Customization?.LogInfo()}{nameof(Delete)} = {Delete}; {nameof(EmployeeId)} = {EmployeeId}; {nameof(LocationId)} = {LocationId}; {nameof(IsSetDefault)} = {IsSetDefault}; " +
                   $"{nameof(EmployeeIds)} count {EmployeeIds?.Count}; {nameof(LocationIds)} count {LocationIds?.Count}; ";
        }
    }

    /// <summary>
    /// The customization an employee or a location uses by default for one type
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfCustomizationRelation
    {
        public WcfCustomizationRelation(int ownerId, int customizationId, CustomizationTypes customizationType)
        {
            OwnerId = ownerId;
            CustomizationId = customizationId;
            CustomizationType = customizationType;
        }

        [DataMember]
        public int OwnerId { get; set; }

        [DataMember]
        public int CustomizationId { get; set; }

        [DataMember]
        public CustomizationTypes CustomizationType { get; set; }
    }
}
