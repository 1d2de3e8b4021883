using System;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlGUI.Tools.Verifications
{
    public static class ToolVerifications
    {
        /// <summary>
        /// Marks the verification the master tool asks for on the issue (beingIssued true) or the return (false) pending;
        /// null (the issue undone) clears both. A tool not pre-verified then gets the NeedsVerification status when saved
        /// </summary>
        public static void IssuedStateChange(this ToolDisplay tool, bool? beingIssued, IDisplayManagerInfo info, bool silentMode,
            Func<int, ToolDisplay> toolGetter = null)
        {
            if (beingIssued == null)
            {
                tool.VerificationInfo &= ~(VerificationStatusInfo.IssueVerifyRequired | VerificationStatusInfo.ReturnVerifyRequired);
            }
            else if (beingIssued == true && tool.MasterTool.IssueVerify.HasValue)
            {
                tool.VerificationInfo |= VerificationStatusInfo.IssueVerifyRequired;
            }
            else if (beingIssued == false && tool.MasterTool.ReturnVerify.HasValue)
            {
                tool.VerificationInfo |= VerificationStatusInfo.ReturnVerifyRequired;
            }
        }
    }
}
