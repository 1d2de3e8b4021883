/*
 * Two ways of pocket training, numbered 0 and 1 in declaration order.
 */
namespace ToolControlSystem.Enums
{
    public enum PocketTrainingTypes
    {
        Drawer = 0,
        Single,
    }
}
