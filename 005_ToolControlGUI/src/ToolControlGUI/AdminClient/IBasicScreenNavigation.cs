using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.AdminClient
{
    //  A screen of objects one can jump to by hot link and select from
    public interface IBasicScreenNavigation
    {
        IScreenObject SelectedScreenObject { get; }
        bool IsChanged { get; }

        void ExecuteHotLink(HotLinkNavigationInfo hotLink);
    }
}
