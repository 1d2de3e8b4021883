using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;
using ToolControlSystem.ModelClasses;

namespace ToolControlSystem.Enums
{
    public enum HotLinkMenuGroupTypes
    {
        JumpLink = 0,
        ClearStatus,
        Scrap,
        UpdateToolQuantity,
        TransferHomeLocation,
        TransferCustody,
        DeliverTo,
        CompleteProcess,
        PrintTag
    }
}
