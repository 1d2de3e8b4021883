using System;

namespace ToolControlSystem.Enums
{
    //  Which bin images a rotary tambour takes around a door transaction (WcfConfig.TambourImage holds the bits)
    [Flags]
    public enum TambourImageModes
    {
        NoImage = 0,
        OriginalBeforeOpen = 1,
        DataAfterClosed = 2,
        VerifyImageAndDBToolStatus = OriginalBeforeOpen | DataAfterClosed,
    }
}
