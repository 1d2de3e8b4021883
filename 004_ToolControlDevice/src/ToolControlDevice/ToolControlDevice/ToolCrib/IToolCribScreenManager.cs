namespace ToolControlDevice.ToolCrib
{
    //  A screen of the tool crib (its main screen, an employee session, admin mode...): the one shown is selected
    public interface IToolCribScreenManager
    {
        bool IsSelected { get; set; }

        bool AreThereUnsavedChanges();
    }
}
