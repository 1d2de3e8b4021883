/*
 * Names the service parameters, numbered from 0 in declaration order, so inserting or moving a
 * member changes the number of every member after it.
 */
namespace ToolControlSystem.Enums
{
    public enum ParameterNamesService
    {
        LargestAvailableId = 0,
        AuthenticationMode,
        AuthenticationEmployeeId,
        SmtpServer,
        SmtpPort,
        SmtpFromAddress,
        SmtpUserName,
        SmtpPassword,
        DeviceBanner,
        DeviceBannerFontSize,
        UserDefinedFieldTitleTool01,
        UserDefinedFieldTitleTool02,
        IssuedToolsPastDueTimeMinutes,
    }
}
