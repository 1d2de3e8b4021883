/*
 * Embedded display buttons; Selection is another name for OkButton, with the same value.
 */
namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public enum EmbeddedDisplayButtons
    {
        TopArrow,
        BottomArrow,
        LeftArrow,
        RightArrow,
        OkButton,
        CancelButton,

        Selection = OkButton,
    }
}
