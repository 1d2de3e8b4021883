namespace ToolControlGUI.Tools.ParentChild
{
    /// <summary>
    /// How a kit's child stands against the kit's template
    /// </summary>
    public enum ChildConditions
    {
        OK,
        Orphan,
        BelowMinQuantity,
        NeedsInstance
    }

    public static class ChildConditionsExtensions
    {
        /// <summary>
        /// True when the kit and its template disagree on the child: a tool the template does not hold, or a template tool the kit lacks
        /// </summary>
        public static bool IsTemplateMismatch(this ChildConditions condition)
        {
            return condition == ChildConditions.Orphan || condition == ChildConditions.NeedsInstance;
        }
    }
}
