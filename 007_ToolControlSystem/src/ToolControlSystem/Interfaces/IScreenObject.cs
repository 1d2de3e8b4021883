/*
 * An item shown on screen by its id and display name.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IScreenObject
    {
        int Id { get; }

        string DisplayName { get; }
    }
}
