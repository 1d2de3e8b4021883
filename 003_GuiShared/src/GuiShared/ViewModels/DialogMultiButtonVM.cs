/*
 * Shows a message with one button per ScreenObjectSelectorDisplay item and an optional cancel
 * button. Selecting an item checks the item's own command, closes the overlay, then runs that
 * command on the item's screen object. Cancelling closes the overlay and runs the cancel callback
 * once.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    //  A message with a button per choice: choosing one closes the dialog and runs the choice's command
    public class DialogMultiButtonVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private Action mCancelCallback;

        public DialogMultiButtonVM(IDisplayManagerBase info, string message, List<ScreenObjectSelectorDisplay> items, bool showCancel = true, Action cancelCallback = null)
            : base(info)
        {
            Message = message;
            Items = items;
            mCancelCallback = cancelCallback;
            // The command parameter is the chosen item, cast to ScreenObjectSelectorDisplay, so a
            // parameter of another type throws.
            SelectCommand = info.CommandFactory.Create(x => Select((ScreenObjectSelectorDisplay)x), ConditionLocations.SelectCommand,
                HandlerType.DisplayOverlay_Background, true, true, true);
            // showCancel fills the can-execute argument, so false leaves the cancel command
            // disabled.
            CancelCommand = info.CommandFactory.Create(x => Cancel(), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay_Background, true, showCancel);
        }

        public string Message { get; }
        public List<ScreenObjectSelectorDisplay> Items { get; }
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        private void Select(ScreenObjectSelectorDisplay item)
        {
            if (item.SelectCommand.CanExecute(item.ScreenObject))
            {
                // The overlay finishes before the item's command runs; if that command cannot run,
                // the dialog stays open.
                OnFinished();
                item.SelectCommand.Execute(item.ScreenObject);
            }
        }

        private void Cancel()
        {
            HardCancel(OverlayFinishTypes.Cancelled);
            mCancelCallback?.Invoke();
            // Cleared so that a second cancel does not run the callback again.
            mCancelCallback = null;
        }
    }
}
