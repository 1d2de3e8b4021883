using System;

namespace ToolControlGUI.Tools.DisplayClasses
{
    /// <summary>
    /// Why a tool needs verification; the two lowest bits are the Info kept on its NeedsVerification status,
    /// the others are what the session learned about it
    /// </summary>
    [Flags]
    public enum VerificationStatusInfo
    {
        None = 0,
        NeedsReplacementVerification = 1 << 0,
        WarnedVerificationNeedsReplacement = 1 << 1,
        ManatoryVerificationNeedsReplacement = 1 << 2,
        WarningVerificationNeedsReplacement = 1 << 3,
        PreVerifiedIssue = 1 << 4,
        PreUnVerifiedIssue = 1 << 5,
        PreVerifiedReturn = 1 << 6,
        PreUnVerifiedReturn = 1 << 7,
        IssueVerifyRequired = 1 << 8,
        ReturnVerifyRequired = 1 << 9,
    }

    public static class VerificationStatusInfoExtensions
    {
        /// <summary>
        /// A replacement verification is pending, or an issue or return was not verified (required and not pre-verified)
        /// </summary>
        public static bool IsVerificationNeeded(this VerificationStatusInfo info)
        {
            return (info & (VerificationStatusInfo.NeedsReplacementVerification | VerificationStatusInfo.WarnedVerificationNeedsReplacement
                            | VerificationStatusInfo.PreUnVerifiedIssue | VerificationStatusInfo.PreUnVerifiedReturn)) != 0
                   || (info.HasFlag(VerificationStatusInfo.IssueVerifyRequired) && !info.HasFlag(VerificationStatusInfo.PreVerifiedIssue))
                   || (info.HasFlag(VerificationStatusInfo.ReturnVerifyRequired) && !info.HasFlag(VerificationStatusInfo.PreVerifiedReturn));
        }
    }
}
