using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations
{
    //  A part of the location editor that needs the type of a new location
    public interface ILocationChildEditor
    {
        void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions);
    }
}
