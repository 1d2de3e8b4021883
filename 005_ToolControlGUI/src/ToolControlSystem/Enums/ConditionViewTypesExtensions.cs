namespace ToolControlSystem.Enums
{
    public static class ConditionViewTypesExtensions
    {
        /// <summary>
        /// A text that sorts the higher conditions first
        /// </summary>
        public static string SortCode(this ConditionViewTypes condition)
        {
            return (int.MaxValue - (int)condition).ToString("D10");
        }
    }
}
