/*
 * Puts the prompt in the top display line and the tail of the typed text in the lines below it.
 * The tail is cut so that it fills those lines at most. The OK button runs the accept command when
 * that command can execute. Any other button, or OK when the command is missing or cannot execute,
 * goes to the base controller.
 */
using System.Windows.Input;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    //  Shows text being typed under its prompt (the end of it when it is long); OK accepts it, cancel drops it
    public class EmbeddedDisplayControllerTextEntry : EmbeddedDisplayController
    {
        private readonly ICommand mAcceptCommand;

        public EmbeddedDisplayControllerTextEntry(IDisplayManagerBase info, ICommand cancelCommand, ICommand acceptCommand, string userPrompt, string text)
            : base(info, cancelCommand, userPrompt, LastPart(info, text), info.EmbeddedDisplay.DisplayLines - 1, 1)
        {
            mAcceptCommand = acceptCommand;
        }

        public void UpdateDisplayedText(string text)
        {
            TextUpdated(LastPart(mInfo, text), true, false);
        }

        public override bool OnButtonPressed(EmbeddedDisplayButtons button)
        {
            // A null accept command makes this test false, so OK then falls through to the base
            // handling.
            if (button == EmbeddedDisplayButtons.OkButton && mAcceptCommand?.CanExecute(null) == true)
            {
                mAcceptCommand.Execute(null);
                return true;
            }
            return base.OnButtonPressed(button);
        }

        private static string LastPart(IDisplayManagerBase info, string text)
        {
            // Room is every display line but the prompt's, times its width; for example 4 lines of
            // 20 columns give 60 characters.
            int room = (info.EmbeddedDisplay.DisplayLines - 1) * info.EmbeddedDisplay.DisplayColumns;
            // Text longer than the room keeps its last characters: 75 characters with 60 of room
            // gives Substring(15). Null or shorter text is returned as it is.
            return text != null && text.Length > room ? text.Substring(text.Length - room) : text;
        }
    }
}
