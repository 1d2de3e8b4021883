/*
 * Defines data-contract records for reports. WcfReport holds a stored report's name, type, owner,
 * data payload and delete flag, and is built through one full constructor. WcfReportRequestData
 * gathers what a report run needs: the report type and ID, a connection string builder, culture,
 * time zone, location, report XML and a hot-link switch. It also captures the UI language when it
 * is created. Each type formats itself as a log string, and the request hides its bulkiest content
 * unless verbose logging is asked for.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfReport : ILoggable
    {
        [DataMember, ExcludeFromUpdateTest]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public ReportTypes ReportType { get; set; }

        [DataMember]
        public int? Owner { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember, ExcludeFromUpdateTest]
        public bool Delete { get; set; }

        public WcfReport(int id, string name, string description, ReportTypes reportType, int? owner, string data, bool delete)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.ReportType = reportType;
            this.Owner = owner;
            this.Data = data;
            this.Delete = delete;
        }

        /// <summary>
        /// Outside code cannot call this constructor, so callers must supply every field through
        /// the public one.
        /// </summary>
        private WcfReport()
        { }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {this.Id}; ");
            sb.Append("Name = " + this.Name + "; ");
            sb.Append("Description = " + this.Description + "; ");
            sb.Append($"{nameof(ReportType)} = {this.ReportType}; ");
            // Owner is nullable and prints empty when no owner is set.
            sb.Append($"{nameof(Owner)} = {this.Owner}; ");

            // Only the payload length is logged, never its content, and the entry is skipped when
            // Data is null.
            if (this.Data != null)
            {
                sb.Append($"{nameof(Data)} Length = {this.Data.Length}; ");
            }

            sb.Append($"{nameof(Delete)} = {this.Delete}; ");
            return sb.ToString();
        }

    }

    [Serializable, DataContract]
    public class WcfReportRequestData
    {
        /// <summary>
        /// supportHotLinks defaults to false. TwoLetterLanguage is the only property not taken from
        /// a parameter.
        /// </summary>
        public WcfReportRequestData(ReportTypes reportType, DbConnectionStringBuilder dbConnectionString, string culture, string timeZoneString, int currentLocationId, string reportXmlString, long reportId, bool supportHotLinks = false)
        {
            this.ReportType = reportType;
            this.DbConnectionString = dbConnectionString;
            this.Culture = culture;
            this.TimeZoneString = timeZoneString;
            this.CurrentLocationId = currentLocationId;
            this.ReportXmlString = reportXmlString;
            this.ReportId = reportId;
            // Read from the calling thread's current UI culture at construction, independently of
            // the culture argument. For example, UI culture fr-FR gives "fr" even when culture is
            // "en-US".
            TwoLetterLanguage = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            this.SupportHotLinks = supportHotLinks;
        }

        /// <summary>
        /// Has no DataMember, so data-contract serialization leaves it out and the receiving side
        /// gets null.
        /// </summary>
        public DbConnectionStringBuilder DbConnectionString { get; set; }

        [DataMember]
        public ReportTypes ReportType { get; set; }

        [DataMember]
        public string TwoLetterLanguage { get; set; }

        [DataMember]
        public string Culture { get; set; }

        [DataMember]
        public string TimeZoneString { get; set; }

        [DataMember]
        public int CurrentLocationId { get; set; }

        [DataMember]
        public string ReportXmlString { get; set; }

        [DataMember]
        public long ReportId { get; set; }

        [DataMember]
        public bool SupportHotLinks { get; set; }

        /// <summary>
        /// The connection string is never logged. The report XML is added only in verbose mode,
        /// starting on a new line.
        /// </summary>
        public string LogInfo(bool verboseMode = false)
        {
            var sb = new StringBuilder();
            sb.Append($"{nameof(ReportId)} = {ReportId}; ");
            sb.Append($"{nameof(ReportType)} = {ReportType}; ");
            sb.Append($"{nameof(CurrentLocationId)} = {CurrentLocationId}; ");
            sb.Append("TwoLetterLanguage = " + TwoLetterLanguage + "; ");
            sb.Append("Culture = " + Culture + "; ");
            sb.Append("TimeZoneString = " + TimeZoneString + "; ");
            sb.Append($"{nameof(SupportHotLinks)} = {SupportHotLinks}; ");

            if (verboseMode)
            {
                sb.Append("\nReportXmlString = " + ReportXmlString + "; ");
            }

            return sb.ToString();
        }
    }
}
