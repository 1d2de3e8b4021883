namespace ToolControlDevice.Hardware.RotaryTambour
{
    //  What the control-board initializer sets on the hardware layer
    public interface IRotaryTambourHalInitializer
    {
        IRotaryTambourController RotaryControlInterface { get; set; }
        string BoardVersion { get; set; }
    }
}
