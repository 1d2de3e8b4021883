/*
 * Turns a list of verification requests into a queue of single yes/no questions and asks them one
 * at a time through overlays launched by the caller. The constructor builds the queue and asks the
 * first question at once, so the launch callback must be able to show an overlay before
 * construction returns. Each answer ORs a flag into the tool, calls the verified or declined
 * callback, then asks the next question. When the queue is empty, the finished callback gets
 * Submitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Verifications
{
    //  Asks the employee each verification requested of the tools, one after the other: a verified one marks the tool pre-verified,
    //  a declined one pre-unverified (saving it then gives it the needs verification status); the finished callback ends it
    public class ToolVerificationManager
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// One entry per requested flag, so a request with both flags yields two entries.
        /// </summary>
        private readonly Queue<(ToolDisplay Tool, VerificationType Verification)> mQuestions;
        private readonly Action<AbstractOverlayBaseVM> mLaunchOverlay;
        private readonly Action<ToolDisplay> mVerifiedCallback;
        private readonly Action<ToolDisplay> mDeclinedCallback;
        private readonly Action<OverlayFinishTypes> mFinishedCallback;

        public ToolVerificationManager(IDisplayManagerInfo info, List<VerificationRequest> requests, Action<AbstractOverlayBaseVM> launchOverlay,
            Action<ToolDisplay> verifiedCallback, Action<ToolDisplay> declinedCallback, Action<OverlayFinishTypes> finishedCallback)
        {
            mInfo = info;
            mLaunchOverlay = launchOverlay;
            mVerifiedCallback = verifiedCallback;
            mDeclinedCallback = declinedCallback;
            mFinishedCallback = finishedCallback;
            // Example: requests A (Issue|Return) and B (Return) give the order (A, Issue), (A,
            // Return), (B, Return); a request with None adds nothing.
            mQuestions = new Queue<(ToolDisplay, VerificationType)>(requests.SelectMany(r =>
                new[] { VerificationType.IssueVerifyRequired, VerificationType.ReturnVerifyRequired }
                    .Where(v => r.RequestedVerifications.HasFlag(v))
                    .Select(v => (r.Tool, v))));
            AskNext();
        }

        private void AskNext()
        {
            // With an empty request list this fires during construction, before the constructor
            // returns.
            if (mQuestions.Count == 0)
            {
                mFinishedCallback?.Invoke(OverlayFinishTypes.Submitted);
                return;
            }
            var (tool, verification) = mQuestions.Dequeue();
            var title = verification == VerificationType.IssueVerifyRequired ? GUIStrings.IssueVerify : GUIStrings.ReturnVerify;
            mLaunchOverlay(new DialogOverlayVM($"{title}\n{tool.PrimaryGridData}\n{tool.ToolDescriptionString}", mInfo, verified =>
            {
                Log.Write($"Tool {tool.Id} {verification}: {(verified ? "verified" : "declined")}");
                if (verification == VerificationType.IssueVerifyRequired)
                {
                    // Flags are only ORed in, never cleared, so bits already set on the tool stay
                    // set.
                    tool.VerificationInfo |= verified ? VerificationStatusInfo.PreVerifiedIssue : VerificationStatusInfo.PreUnVerifiedIssue;
                }
                else
                {
                    tool.VerificationInfo |= verified ? VerificationStatusInfo.PreVerifiedReturn : VerificationStatusInfo.PreUnVerifiedReturn;
                }
                (verified ? mVerifiedCallback : mDeclinedCallback)?.Invoke(tool);
                AskNext();
            }, GUIStrings.Yes, GUIStrings.No));
        }
    }
}
