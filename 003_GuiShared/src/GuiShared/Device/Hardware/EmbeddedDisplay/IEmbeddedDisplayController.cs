namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    //  What drives the embedded display while it holds it: gets the buttons, and hears when a sub-controller it opened closes
    public interface IEmbeddedDisplayController
    {
        bool OverridesButtonPress { get; }
        bool OnButtonPressed(EmbeddedDisplayButtons button);
        void ChildClosing();
    }
}
