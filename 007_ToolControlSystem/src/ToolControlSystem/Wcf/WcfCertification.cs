/*
 * Defines four WCF data contracts for certifications, verifications, units and user-defined
 * fields. Each has an integer id, data members and a LogInfo that writes chosen members as "Name =
 * value; " pairs on one line. Certification, unit and user-defined field get their DisplayName
 * from a WcfCustomText through its ToString, so the name follows the current UI language and is
 * null when no text object is set. Verification uses its plain Name instead. The same three types
 * carry a Delete flag next to their data.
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
    public partial class WcfCertification : ILoggable, IScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool PinRequired { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        /// <summary>
        /// Null when CustomText is null; otherwise the text for the current UI language, falling
        /// back to the "en" entry, or the resource text when the custom text is localized.
        /// </summary>
        public string DisplayName => CustomText?.ToString();

        public string LogInfo()
        {
            // Nests the custom text's own LogInfo, so the text of every language is logged; a null
            // CustomText leaves the value after "CustomText = " empty.
            return $"{nameof(Id)} = {Id}; {nameof(PinRequired)} = {PinRequired}; CustomText = {CustomText?.LogInfo()}; {nameof(Delete)} = {Delete}; ";
        }
    }

    [Serializable]
    [DataContract]
    public partial class WcfVerification : ILoggable, IScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        [DataMember]
        public DateTime? ImageUpdated { get; set; }

        [DataMember]
        public DateTime? SoundUpdated { get; set; }

        [DataMember]
        public bool DualUserVerify { get; set; }

        [DataMember]
        public int Options { get; set; }

        /// <summary>
        /// Unlike the other three types, the display name comes from the plain Name string, not
        /// from CustomText.
        /// </summary>
        public string DisplayName => Name;

        public string LogInfo()
        {
            // Logs neither CustomText nor the two update timestamps.
            return $"{nameof(Id)} = {Id}; {nameof(Name)} = {Name}; {nameof(Description)} = {Description}; {nameof(DualUserVerify)} = {DualUserVerify}; {nameof(Options)} = {Options}; ";
        }
    }

    [Serializable]
    [DataContract]
    public partial class WcfUnit : ILoggable, IScreenObject
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public WcfCustomText CustomText { get; set; }

        [DataMember]
        public bool AllowDecimals { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        public string DisplayName => CustomText?.ToString();

        public string LogInfo()
        {
            return $"{nameof(Id)} = {Id}; {nameof(AllowDecimals)} = {AllowDecimals}; CustomText = {CustomText?.LogInfo()}; {nameof(Delete)} = {Delete}; ";
        }
    }

    /// <summary>
    /// A field the customer adds to a table (UserDefinedFields table); its values live in a column of the target table
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class WcfUserDefinedField : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public UserDefinedFieldTargets TargetTable { get; set; }

        [DataMember]
        public UserDefinedFieldDataTypes DataType { get; set; }

        [DataMember]
        public WcfCustomText NameText { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        public string DisplayName => NameText?.ToString();

        public string LogInfo()
        {
            // Enum values are interpolated, so TargetTable and DataType appear by member name.
            return $"{nameof(ID)} = {ID}; {nameof(TargetTable)} = {TargetTable}; {nameof(DataType)} = {DataType}; NameText = {NameText?.LogInfo()}; {nameof(Delete)} = {Delete}; ";
        }
    }
}
