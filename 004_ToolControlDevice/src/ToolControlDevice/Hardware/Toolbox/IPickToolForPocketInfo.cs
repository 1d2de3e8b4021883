using ToolControlSystem.Interfaces;

namespace ToolControlDevice.Hardware.Toolbox
{
    //  A choice of tool for a drawer pocket, shown in a pocket picker
    public interface IPickToolForPocketInfo : IScreenObject
    {
    }
}
