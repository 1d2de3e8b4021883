/*
 * Builds the command set of a standard device overlay. The constructor wraps each pair of virtual
 * can-execute and execute methods in an AdvancedCommand that logs each use and runs its work
 * through the info object's error handler at that command's condition location. Subclasses turn
 * buttons on by overriding the can-execute methods, since all but finish and keyboard default to
 * false with empty work. Finish marks the overlay submitted and finishes it. The keyboard command
 * opens a touch keyboard whose text is republished as a user scan, so typed input reaches the same
 * listeners as a scanner.
 */
using System;
using System.Windows.Input;
using GuiShared;
using GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    //  A titled overlay in the device's standard frame: finish and cancel, and the frame's other buttons, each
    //  offered when the overlay says it can run
    public abstract class AbstractStandardDeviceOverlayVM : AbstractStandardDeviceOverlayBaseVM, IStandardDeviceOverlay
    {
        protected AbstractStandardDeviceOverlayVM(string title, IDisplayManagerInfo info, HelpMenuKey helpMenuKey = HelpMenuKey.None,
            bool writeToFile = true, int inactivityTimeoutSeconds = 0, bool showKeyboard = false, Action<OverlayFinishTypes> closedCallback = null)
            : base(title, info, helpMenuKey, writeToFile, closedCallback, inactivityTimeoutSeconds)
        {
            // Info must be assigned before the commands are built, because Command reads
            // Info.ErrorHandlerFactory and would get a null info object otherwise.
            Info = info;
            ShowKeyboard = showKeyboard;
            // Each lambda calls the virtual can-execute method every time it is asked instead of
            // capturing one result, so a subclass's answer is evaluated afresh whenever WPF
            // requeries.
            FinishCommand = Command(ConditionLocations.FinishCommand, () => FinishCommandCanExecute(), FinishCommandExecute);
            HelpCommand = Command(ConditionLocations.HelpCommand, () => HelpCommandCanExecute(), HelpCommandExecute);
            QrCommand = Command(ConditionLocations.QrCommand, () => QrCommandCanExecute(), QrCommandExecute);
            DiagnosticsCommand = Command(ConditionLocations.DiagnosticsCommand, () => DiagnosticsCommandCanExecute(), DiagnosticsCommandExecute);
            SettingsCommand = Command(ConditionLocations.SettingsCommand, () => SettingsCommandCanExecute(), SettingsCommandExecute);
            AdvanceCommand = Command(ConditionLocations.AdvanceCommand, () => AdvanceCommandCanExecute(), AdvanceCommandExecute);
            KeyboardCommand = Command(ConditionLocations.KeyboardCommand, () => KeyboardCommandCanExecute(), KeyboardCommandExecute);
        }

        /// <summary>
        /// Holds the info passed to the constructor, typed as IDisplayManagerInfo, and hides the
        /// base member of the same name.
        /// </summary>
        public new IDisplayManagerInfo Info { get; }
        public bool ShowKeyboard { get; }

        public ICommand FinishCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand QrCommand { get; }
        public ICommand DiagnosticsCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand AdvanceCommand { get; }
        public ICommand KeyboardCommand { get; }

        private ICommand Command(ConditionLocations location, Func<bool> canExecute, Action execute)
        {
            // The true argument logs each execution of the command, and HandlerType.DisplayOverlay
            // is what the error handler receives for every command built here.
            return new AdvancedCommand(Info.ErrorHandlerFactory, location, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => canExecute(),
                ExecuteDelegate = x => execute(),
            };
        }

        protected virtual bool FinishCommandCanExecute() => true;

        protected virtual void FinishCommandExecute()
        {
            // FinishType is set before OnFinished, so it is already in place while the overlay
            // finishes.
            FinishType = OverlayFinishTypes.Submitted;
            OnFinished();
        }

        protected virtual bool HelpCommandCanExecute() => false;
        protected virtual void HelpCommandExecute() { }
        protected virtual bool QrCommandCanExecute() => false;
        protected virtual void QrCommandExecute() { }
        protected virtual bool DiagnosticsCommandCanExecute() => false;
        protected virtual void DiagnosticsCommandExecute() { }
        protected virtual bool SettingsCommandCanExecute() => false;
        protected virtual void SettingsCommandExecute() { }
        protected virtual bool AdvanceCommandCanExecute() => false;
        protected virtual void AdvanceCommandExecute() { }
        /// <summary>
        /// Unless overridden, the keyboard button follows the showKeyboard constructor flag.
        /// </summary>
        protected virtual bool KeyboardCommandCanExecute() => ShowKeyboard;
        protected virtual void KeyboardCommandExecute()
        {
            // The keyboard opens with the full key set, this overlay's title and empty starting
            // text, and its entry goes to OnKeyboardEntry.
            new TouchScreenKeyboardOverlayVM(Info, TouchScreenKeyboardKeySets.FullKeyboard, Title, string.Empty, OnKeyboardEntry, false).Launch();
        }

        private void OnKeyboardEntry(string text)
        {
            // A null or empty entry publishes nothing.
            if (!string.IsNullOrEmpty(text))
            {
                // Typed text goes out as a UserScanReceivedEvent tagged with the Keyboard source,
                // so subscribers handle it like a scan but can still tell where it came from.
                Info.EventManager.GetEvent<UserScanReceivedEvent>().Publish(new UserScanData(text, UserScanSources.Keyboard));
            }
        }
    }
}
