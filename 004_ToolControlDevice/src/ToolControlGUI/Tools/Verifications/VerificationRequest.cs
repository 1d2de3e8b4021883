/*
 * An immutable pairing of a tool with the flags saying which questions ToolVerificationManager
 * asks about it.
 */
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlGUI.Tools.Verifications
{
    //  A tool and the verifications asked of it
    public class VerificationRequest
    {
        public VerificationRequest(ToolDisplay tool, VerificationType requestedVerifications)
        {
            Tool = tool;
            RequestedVerifications = requestedVerifications;
        }

        public ToolDisplay Tool { get; }
        public VerificationType RequestedVerifications { get; }
    }
}
