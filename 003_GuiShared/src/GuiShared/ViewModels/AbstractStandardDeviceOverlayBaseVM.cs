/*
 * Base for device overlays that show a title, a help key and a cancel button. The constructor
 * builds CancelCommand through two virtual hooks: CancelCommandCreate makes the command and
 * CancelCommandExecute is what it runs, and a derived class can override either one.
 */
using System;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    //  A titled overlay of the device screens, with a cancel button and a help key
    public abstract class AbstractStandardDeviceOverlayBaseVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        protected AbstractStandardDeviceOverlayBaseVM(string title, IDisplayManagerBase info, HelpMenuKey helpMenuKey = HelpMenuKey.None,
            bool writeToFile = true, Action<OverlayFinishTypes> closedCallback = null, int inactivityTimeoutSeconds = 0)
            : base(info, inactivityTimeoutSeconds, closedCallback)
        {
            Title = title;
            HelpMenuKey = helpMenuKey;
            CancelCommand = CancelCommandCreate(ConditionLocations.CancelCommand, writeToFile, CancelCommandExecute, true);
        }

        public string Title { get; }
        public HelpMenuKey HelpMenuKey { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Called from the base constructor, so an override runs before the derived class's
        /// constructor body, while that class's fields are still unset.
        /// </summary>
        protected virtual ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
        {
            return Info.CommandFactory.Create(x => defaultExecute(), defaultLocation, HandlerType.DisplayOverlay_Background, defaultWriteToFile, defaultCanExecute);
        }

        protected virtual void CancelCommandExecute()
        {
            HardCancel(OverlayFinishTypes.Cancelled);
        }
    }
}
