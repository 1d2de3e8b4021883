using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A location template with the location generics it offers (Delete removes it)
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTemplateUpdate : ILoggable, IScreenObject
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public WcfTemplateGenericJunction[] Generics { get; set; }

        public string DisplayName => Name;

        public string LogInfo()
        {
            var info = new StringBuilder($"{nameof(Id)} = {Id}; {nameof(Name)} = {Name}; {nameof(Delete)} = {Delete}; ");
            if (Generics != null) info.Append($"{nameof(Generics)} = {string.Join(",", Generics.Select(g => g.LogInfo()))}; ");
            return info.ToString();
        }
    }

    /// <summary>
    /// One row of LocationTemplates_Generics: a generic a template offers, and whether it asks for a work order
    /// </summary>
    [Serializable]
    [DataContract]
    public struct WcfTemplateGenericJunction
    {
        public WcfTemplateGenericJunction(int templateId, int genericId, bool workOrderEnabled)
        {
            TemplateId = templateId;
            GenericId = genericId;
            WorkOrderEnabled = workOrderEnabled;
        }

        [DataMember]
        public int TemplateId { get; set; }

        [DataMember]
        public int GenericId { get; set; }

        [DataMember]
        public bool WorkOrderEnabled { get; set; }

        public string LogInfo()
        {
            return $"{TemplateId}/{GenericId}{(WorkOrderEnabled ? "/WO" : string.Empty)}";
        }
    }

    /// <summary>
    /// A verification to write or delete, with the master tools that use it on issue and on return
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfVerificationUpdate : ILoggable
    {
        [DataMember]
        public WcfVerification Verification { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public int[] MasterToolIdsForIssue { get; set; }

        [DataMember]
        public int[] MasterToolIdsForReturn { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder(Verification?.LogInfo() ?? string.Empty);
            info.Append($"{nameof(Delete)} = {Delete}; ");
            if (MasterToolIdsForIssue != null) info.Append($"{nameof(MasterToolIdsForIssue)} = {string.Join(",", MasterToolIdsForIssue)}; ");
            if (MasterToolIdsForReturn != null) info.Append($"{nameof(MasterToolIdsForReturn)} = {string.Join(",", MasterToolIdsForReturn)}; ");
            return info.ToString();
        }
    }
}
