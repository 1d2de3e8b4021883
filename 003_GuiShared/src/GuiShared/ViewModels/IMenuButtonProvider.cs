using System.Windows.Input;

namespace GuiShared.ViewModels
{
    //  A choice shown as a button on the screen, or as a line of an embedded display menu
    public interface IMenuButtonProvider
    {
        string DisplayName { get; }
        string ShortDisplayName { get; }
        ICommand SelectCommand { get; }
    }
}
