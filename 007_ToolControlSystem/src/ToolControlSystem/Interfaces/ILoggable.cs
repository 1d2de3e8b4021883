/*
 * Lets an object describe itself as one line of log text.
 */
namespace ToolControlSystem.Interfaces
{
    public interface ILoggable
    {
        string LogInfo();
    }
}
