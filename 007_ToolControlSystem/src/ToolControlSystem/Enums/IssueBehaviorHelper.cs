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

        /// <summary>
        /// A master tool a locker hub compartment can hold: one item per record, handed out and taken back through the door
        /// </summary>
        public static bool ValidInLockerHubCompartment(this IssueBehavior issueBehavior)
        {
            return issueBehavior.IsDurable();
        }

        /// <summary>
        /// A master tool a rotary tambour bin can hold: one item per record, and not a kit (a bin holds a single item)
        /// </summary>
        public static bool ValidInRotaryTambourBin(this IssueBehavior issueBehavior)
        {
            return issueBehavior.IsDurable() && issueBehavior != IssueBehavior.Kit;
        }

        /// <summary>
        /// A master tool an RFID cabinet issues and takes back by its tag: one tagged item per record
        /// </summary>
        public static bool ValidToIssueOrReturnFromRfidCabinet(this IssueBehavior issueBehavior)
        {
            return issueBehavior.IsDurable();
        }
    }
}
