/*
 * A tool status definition as a data contract, with localizable name and abbreviation texts, a
 * colour, enum-valued settings for devices, behaviour and Andon lights, and a few flags. The
 * computed members are derived from Behavior, Id and NameText and are not serialized, because they
 * carry no DataMember.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A status a tool can carry (StatusTypes table); the ids of the defaults are the ToolStatuses values
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfStatusType : ILoggable, IScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// DisplayName is built from NameText through its ToString.
        /// </summary>
        [DataMember]
        public WcfCustomText NameText { get; set; }

        [DataMember]
        public WcfCustomText AbbrevText { get; set; }

        /// <summary>
        /// Colour as #RRGGBB
        /// </summary>
        [DataMember]
        public string Background { get; set; }

        /// <summary>
        /// SupportedDevices and IssueLockOut share the StatusTypeSupportedDevices type.
        /// </summary>
        [DataMember]
        public StatusTypeSupportedDevices SupportedDevices { get; set; }

        [DataMember]
        public bool Protected { get; set; }

        [DataMember]
        public StatusTypeBehaviors Behavior { get; set; }

        [DataMember]
        public bool ReturnClearPrompt { get; set; }

        [DataMember]
        public bool BlockSetPresent { get; set; }

        [DataMember]
        public StatusTypeAndonCustomBehaviors AndonLightBehavior { get; set; }

        [DataMember]
        public bool SuppressCustomBehavior { get; set; }

        [DataMember]
        public StatusTypeSupportedDevices IssueLockOut { get; set; }

        /// <summary>
        /// Each of these four flags compares Behavior with a single value, so at most one of them
        /// is true, and none is true for any other Behavior value.
        /// </summary>
        public bool GenerateWarning => Behavior == StatusTypeBehaviors.GenerateWarning;

        public bool GenerateAlert => Behavior == StatusTypeBehaviors.GenerateAlert;

        public bool HideIssuedTool => Behavior == StatusTypeBehaviors.HideIssuedTool;

        public bool UndefinedState => Behavior == StatusTypeBehaviors.UndefinedState;

        /// <summary>
        /// Returns null when NameText is null.
        /// </summary>
        public string DisplayName => NameText?.ToString();

        /// <summary>
        /// Only the status of tools returned to a managed rack (ReturnManagedOnRack) marks a tool managed out of its box
        /// </summary>
        public bool AllowsManagedOutOfBoxBehavior() => Id == (int)ToolStatuses.ReturnManagedOnRack;

        /// <summary>
        /// NameText and AbbrevText are written only when set, each through its own LogInfo.
        /// ReturnClearPrompt and BlockSetPresent never appear in the log.
        /// </summary>
        public string LogInfo()
        {
            var info = new StringBuilder();
            info.Append($"{nameof(Id)} = {Id}; ");
            if (NameText != null) info.Append($"{nameof(NameText)} = {NameText.LogInfo()}; ");
            if (AbbrevText != null) info.Append($"{nameof(AbbrevText)} = {AbbrevText.LogInfo()}; ");
            info.Append($"{nameof(Background)} = {Background}; ");
            info.Append($"{nameof(SupportedDevices)} = {SupportedDevices}; ");
            info.Append($"{nameof(Protected)} = {Protected}; ");
            info.Append($"{nameof(Behavior)} = {Behavior}; ");
            info.Append($"{nameof(AndonLightBehavior)} = {AndonLightBehavior}; ");
            info.Append($"{nameof(SuppressCustomBehavior)} = {SuppressCustomBehavior}; ");
            info.Append($"{nameof(IssueLockOut)} = {IssueLockOut}; ");
            return info.ToString();
        }
    }
}
