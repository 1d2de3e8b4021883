using System;

namespace ToolControlSystem.Enums
{
    //  What a tool's tag scanned at a device may do (Configs.ToolScanActions): take in a tool of another device at the tool crib
    //  or locker hub, return or issue it at the locker hub
    [Flags]
    public enum ToolScanActionOptions
    {
        None = 0,
        TC_Transfer = 1,
        LH_Transfer = 2,
        LH_Return = 4,
        LH_Issue = 8,

        HandleToolFromDifferentDevice = TC_Transfer,
        ReturnWithTagScan = LH_Return,
        ScanActionI = LH_Return,
        SummaryScan = LH_Issue,
    }
}
