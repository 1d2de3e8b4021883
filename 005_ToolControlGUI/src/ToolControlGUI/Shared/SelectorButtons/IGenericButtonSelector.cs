using System.Windows.Input;
using ToolControlOperations;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorButtons
{
    //  A screen of buttons, one per choice, with a way up and back home
    public interface IGenericButtonSelector
    {
        string UserInstructions { get; }
        string ErrorDisplayMessage { get; }
        string OverrideChoicesText { get; }
        /// <summary>
        /// One button is shown for each item in Choices.
        /// </summary>
        ObservableCollectionRange<IScreenObject> Choices { get; }
        ICommand SelectCommand { get; }
        ICommand UpCommand { get; }
        ICommand HomeCommand { get; }
    }
}
