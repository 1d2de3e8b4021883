namespace ToolControlGUI.AdminClient
{
    public static class ScreenState
    {
        /// <summary>
        /// The id an editor shows while a new item is being created
        /// </summary>
        public const int NEW_ID = -1;
    }
}
