/*
 * Groups hot link menu actions with implicit numbers from JumpLink = 0 to Actions = 26, followed
 * by aliases that reuse those numbers.
 */
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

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
        PrintTag,
        Return,
        Checkout,
        Force,
        ManageOut,
        Dispose,
        MassEdit,
        Self,
        Master,
        Employee,
        WorkLocation,
        Kit,
        ToolRetirement,
        ToolStatusUpdate,
        /// <summary>
        /// None is 22, not zero, so default(HotLinkMenuGroupTypes) is JumpLink rather than None.
        /// </summary>
        None,
        MiscActions,
        CruiseLocation,
        Object,
        Actions,
        /// <summary>
        /// Each alias compares equal to its target, e.g. MapToDevice == DeliverTo == 6 and
        /// PrintTags == MassEdit == 14.
        /// </summary>
        GoTo = JumpLink,
        JumpTo = JumpLink,
        Deliver = DeliverTo,
        DeliverTools = DeliverTo,
        DeliverTool = ToolRetirement,
        MoveHomeLocation = TransferHomeLocation,
        ChangeHomeLocation = TransferHomeLocation,
        PrintTags = MassEdit,
        ChangeToolInventory = UpdateToolQuantity,
        UpdateStatusType = ToolStatusUpdate,
        MapToDevice = DeliverTo,
        MarkToolAsUsed = CompleteProcess,
        SelectionAction = MassEdit,
    }
}
