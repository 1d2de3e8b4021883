using System;

namespace ToolControlSystem.Enums
{
    //  Which tag scans a device asks for to confirm a tool (Configs.ToolConfirms): at the locker hub, on return and on issue
    [Flags]
    public enum ToolConfirmOptions
    {
        None = 0,
        LH_ReturnTag = 1,
        LH_IssueTag = 2,

        ReqTagScanToReturn = LH_ReturnTag,
        RequireConfirmScan = LH_ReturnTag,
        IssueScan = LH_IssueTag,
    }
}
