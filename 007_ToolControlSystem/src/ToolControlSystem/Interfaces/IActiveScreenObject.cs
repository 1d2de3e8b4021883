/*
 * A screen object that also reports whether it has been deactivated.
 */
namespace ToolControlSystem.Interfaces
{
    public interface IActiveScreenObject : IScreenObject
    {
        bool Deactivated { get; }
    }
}
