/*
 * Kinds of notification log entry: an email or a text entry added or deleted.
 */
namespace ToolControlSystem.Enums
{
    public enum NotificationLogTypes
    {
        EmailAdded,
        EmailDeleted,
        TextAdded,
        TextDeleted,
    }
}
