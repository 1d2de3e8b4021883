namespace GuiShared.ViewModels
{
    //  The answers a DialogOverlayVM offers
    public enum DialogType
    {
        YesNoCancel,
    }
}
