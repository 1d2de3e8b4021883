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

        /// <summary>
        /// A master tool that can be a child of a kit: anything but a kit
        /// </summary>
        public static bool ValidToolChild(this IssueBehavior issueBehavior)
        {
            return issueBehavior != IssueBehavior.Kit;
        }
    }
}
