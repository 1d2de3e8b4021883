namespace ToolControlSystem.EventLog
{
    public static partial class EventLog
    {
        /// <summary>
        /// Shown in an event log for a value that was not set
        /// </summary>
        public const string EMPTY_SYMBOL = "-";

        /// <summary>
        /// Between the old and the new value of a change
        /// </summary>
        public const string CHANGE_SYMBOL = " -> ";
    }
}
