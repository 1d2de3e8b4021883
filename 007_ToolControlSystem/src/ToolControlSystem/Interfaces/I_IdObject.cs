/*
 * Any object that exposes an integer Id through a getter.
 */
namespace ToolControlSystem.Interfaces
{
    public interface I_IdObject
    {
        int Id { get; }
    }
}
