/*
 * The kind of record a tag collides with, None (0) meaning no collision.
 */
namespace ToolControlSystem.Enums
{
    public enum TagCollisionTypes
    {
        None = 0,
        Tool,
        Location,
        MasterTool,
        TrackingBag,
    }
}
