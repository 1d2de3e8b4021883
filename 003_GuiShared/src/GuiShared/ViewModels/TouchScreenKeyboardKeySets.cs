/*
 * The sets of keys a touch-screen keyboard overlay can be given.
 */
namespace GuiShared.ViewModels
{
    public enum TouchScreenKeyboardKeySets
    {
        FullKeyboard,
        SerialNumberEntry,
        TenKey,
        PwOnly,
    }
}
