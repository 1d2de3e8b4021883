namespace GuiShared.Device
{
    //  What every device's state manager is: the shared base and the tool crib's own manager implement it; no caller uses a member through it
    public interface IStateManagerBase
    {
    }
}
