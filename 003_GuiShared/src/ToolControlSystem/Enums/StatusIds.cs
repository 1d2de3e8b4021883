namespace ToolControlSystem.Enums
{
    //  Ids of the protected status types (StatusTypeDefaults: one per ToolStatuses value)
    public static class StatusIds
    {
        //  A tool whose data had to be cleared waits for an inventory check to be confirmed
        public const int REQUIRE_INVENTORY_CHECK = (int)ToolStatuses.NeedConfirmation;
    }
}
