using System;

namespace ToolControlGUI.Tools.Verifications
{
    //  The verifications asked of a tool
    [Flags]
    public enum VerificationType
    {
        None = 0,
        IssueVerifyRequired = 1 << 0,
        ReturnVerifyRequired = 1 << 1,
    }
}
