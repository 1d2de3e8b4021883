/*
 * An item of a mass edit: its locations and whether a change is refused.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem.MassEdit
{
    public interface IMassEditItem
    {
        int HomeLocationId { get; }
        int DeviceLocationId { get; }
        bool IsUnsupportedRequest { get; }
        ChangeProhibitedReasons ErrorType { get; }
    }
}
