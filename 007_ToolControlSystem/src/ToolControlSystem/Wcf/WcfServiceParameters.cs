/*
 * Service-wide settings in one contract, with nested authentication and SMTP parts that each log
 * themselves. LogInfo on the whole object chains the nested LogInfo calls through null-conditional
 * access, so a part left null adds nothing to the log.
 */
using System;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The service-wide settings (Parameters table). A part left null is not changed by an update.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfServiceParameters : ILoggable
    {
        [DataMember]
        public AuthenticationParameters AuthenticationParams { get; set; }

        [DataMember]
        public SmtpParameters SmtpParams { get; set; }

        [DataMember]
        public string DeviceBanner { get; set; }

        /// <summary>
        /// Nullable, so a missing font size shows up as an empty value in the log, as in
        /// "DeviceBannerFontSize = ; ".
        /// </summary>
        [DataMember]
        public int? DeviceBannerFontSize { get; set; }

        [DataMember]
        public string UserDefinedFieldTitleTool01 { get; set; }

        [DataMember]
        public string UserDefinedFieldTitleTool02 { get; set; }

        [DataMember]
        public CardScannerConfig CardScannerConfig { get; set; }

        /// <summary>
        /// CardScannerConfig and BadgeScannerFormat are not written to the log.
        /// </summary>
        [DataMember]
        public WcfBadgeScannerFormat BadgeScannerFormat { get; set; }

        public string LogInfo()
        {
            // A null part becomes an empty string inside the interpolation. For example, with
            // SmtpParams null the line runs straight from the authentication fields to
            // DeviceBanner.
            return $"{AuthenticationParams?.LogInfo()}{SmtpParams?.LogInfo()}{nameof(DeviceBanner)} = {DeviceBanner}; {nameof(DeviceBannerFontSize)} = {DeviceBannerFontSize}; " +
                   $"{nameof(UserDefinedFieldTitleTool01)} = {UserDefinedFieldTitleTool01}; {nameof(UserDefinedFieldTitleTool02)} = {UserDefinedFieldTitleTool02}; ";
        }
    }

    /// <summary>
    /// The admin login mode, and the employee whose user name (and, with DB_LOGIN, login) it uses
    /// </summary>
    [Serializable]
    [DataContract]
    public class AuthenticationParameters : ILoggable
    {
        [DataMember]
        public AuthenticationMode Mode { get; set; }

        [DataMember]
        public int? EmployeeId { get; set; }

        [DataMember]
        public string EmployeeUserName { get; set; }

        /// <summary>
        /// Login is carried but left out of LogInfo.
        /// </summary>
        [DataMember]
        public string Login { get; set; }

        public string LogInfo()
        {
            return $"{nameof(Mode)} = {Mode}; {nameof(EmployeeId)} = {EmployeeId}; {nameof(EmployeeUserName)} = {EmployeeUserName}; ";
        }
    }

    /// <summary>
    /// The mail server the service sends notifications and reports through; its password travels apart
    /// </summary>
    [Serializable]
    [DataContract]
    public class SmtpParameters : ILoggable
    {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public string FromAddress { get; set; }

        [DataMember]
        public string UserName { get; set; }

        public string LogInfo()
        {
            // The SMTP user name is logged, but this type has no password field.
            return $"{nameof(Server)} = {Server}; {nameof(Port)} = {Port}; {nameof(FromAddress)} = {FromAddress}; {nameof(UserName)} = {UserName}; ";
        }
    }
}
