namespace ToolControlSystem.Enums
{
    public static class IssueBehaviorHelper
    {
        /// <summary>
        /// One physical item per tool record (quantity 1), as opposed to stock counted by quantity
        /// </summary>
        public static bool IsDurable(this IssueBehavior issueBehavior)
        {
            switch (issueBehavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.PartialDurable:
                case IssueBehavior.Kit:
                case IssueBehavior.Device:
                case IssueBehavior.IssueFromAnyLocation:
                case IssueBehavior.Direct:
                case IssueBehavior.Personal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
