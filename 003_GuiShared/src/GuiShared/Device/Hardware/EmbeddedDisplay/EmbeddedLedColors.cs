/*
 * LED colors; Off comes first, so it is the default value.
 */
namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public enum EmbeddedLedColors
    {
        Off,
        Red,
        Green,
        Amber,
    }
}
