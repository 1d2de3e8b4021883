namespace ToolControlGUI.Tools.Filters
{
    //  The filter a tool search at the device starts with
    public enum FilterInventoryPreActivateModes
    {
        NONE,
    }

    public static class FilterInventoryPreActivateModesExtensions
    {
        public static bool IsCurrentUserFilterable(this FilterInventoryPreActivateModes mode)
        {
            return mode != FilterInventoryPreActivateModes.NONE;
        }
    }
}
