namespace GuiShared.ViewModels
{
    //  How an overlay came to an end
    public enum OverlayFinishTypes
    {
        Submitted,
        Cancelled,
        ChildVmTimedOut,
        ExpireOne,
        Upgrading,
        Other,

        Success = Submitted,
        Cancel = Cancelled,
        Timeout = ChildVmTimedOut,
    }
}
