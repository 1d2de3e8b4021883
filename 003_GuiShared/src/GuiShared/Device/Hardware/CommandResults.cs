/*
 * Command outcomes. The aliases share values with the main names, so default(CommandResults) is
 * Success, and ToString on an aliased value may print either name.
 */
namespace GuiShared.Device.Hardware
{
    public enum CommandResults
    {
        Success,
        Timeout,
        Error,
        Cancelled,
        Incomplete,
        Invalid,
        Failure,
        Absent,
        CurrentModeNotAllowNewMode,
        DeviceReportedIncorrectModeForRequest,

        // names used elsewhere for the same results
        SUCCESS = Success,
        Cr_Okay = Success,
        no_error = Success,
        NO_RESPONSE = Timeout,
        None = Timeout,
        COMMAND_REJECT = Error,
        Cr_Fail = Error,
        HoardwareError = Error,
    }
}
