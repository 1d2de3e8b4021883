/*
 * Overlay that shows a screen navigation manager and lets the user pick a screen object or close.
 * One public constructor sets up selection mode, with an optional initial item and a callback. The
 * other sets up browse-only mode with neither. Both go through the private constructor. Select and
 * Cancel first check the manager for unsaved changes. If there are any, they ask through a
 * save-changes dialog and proceed only on a discard answer. Finishing closes the overlay with
 * OnFinished, then passes the callback the selected object, or null on cancel.
 */
using Common;
using GuiShared;
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    public class ScreenManagerOverlayVM : AbstractOverlayVM
    {
        /// <summary>
        /// Null in browse-only mode. Every invocation uses ?. so nothing is reported then.
        /// </summary>
        private readonly Action<ToolControlSystem.Interfaces.IScreenObject> mCallback;

        public ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, int? initialSelectedId,
            Action<ToolControlSystem.Interfaces.IScreenObject> callback, IDisplayManagerInfo info)
            : this(userPrompt, manager, initialSelectedId, callback, true, info)
        {
        }

        public ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, IDisplayManagerInfo info)
            : this(userPrompt, manager, null, null, false, info)
        {
        }

        private ScreenManagerOverlayVM(string userPrompt, IBasicScreenNavigation manager, int? initialSelectedId,
            Action<ToolControlSystem.Interfaces.IScreenObject> callback, bool enableSelection, IDisplayManagerInfo info)
            : base(info, 0, null)
        {
            mCallback = callback;
            Instructions = userPrompt;
            Manager = manager;
            EnableSelection = enableSelection;

            // Example: initialSelectedId 42 navigates the manager by hot link to id 42 before the
            // commands exist. Null leaves the manager where it is.
            if (initialSelectedId != null)
            {
                Manager.ExecuteHotLink(new ToolControlSystem.DisplayClasses.HotLinkNavigationInfo((int)initialSelectedId));
            }

            // Enabled only while the manager has a selected object.
            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.SelectCommand, HandlerType.Standard, false)
            {
                CanExecuteDelegate = (x) => Manager.SelectedScreenObject != null,
                ExecuteDelegate = (x) => SelectExecute()
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Standard)
            {
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => CancelExecute()
            };
        }

        #region Properties

        public string Instructions { get; }

        public bool EnableSelection { get; }
        
        public IBasicScreenNavigation Manager { get; }

        /// <summary>
        /// False when there is no manager, so closing then skips the save-changes prompt.
        /// </summary>
        public override bool IsChanged => Manager?.IsChanged ?? false;

        #endregion

        #region Commands

        public ICommand SelectCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion

        #region Command Functionality

        private void CancelExecute()
        {
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to keep or discard");
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, OnDiscardChangesDialogResult).Launch();
            }
            else
            {
                Cancel();
            }
        }

        /// <summary>
        /// The overlay closes before the callback runs. Cancel always reports null, even if
        /// something is selected.
        /// </summary>
        private void Cancel()
        {
            OnFinished();
            mCallback?.Invoke(null);
        }

        private void OnDiscardChangesDialogResult(bool discardChanges)
        {
            Log.Write($"User response to discard {discardChanges}");

            // If the user keeps the changes, nothing happens and the overlay stays open.
            if (discardChanges)
            {
                Cancel();
            }
        }

        private void SelectExecute()
        {
            if (IsChanged)
            {
                Log.Write("Unsaved changes, asking user to keep or discard");
                // Same prompt as cancel. Keeping the changes leaves the overlay open with nothing
                // selected and reported.
                DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, Info, (discardChanges) =>
                {
                    if (discardChanges)
                    {
                        Select();
                    }
                }).Launch();
            }
            else
            {
                Select();
            }
        }

        private void Select()
        {
            // The log shows "null" and an empty id if the selection is gone by the time this runs.
            Log.Write($"User selected {Manager.SelectedScreenObject?.DisplayName ?? "null"} (Id: {Manager.SelectedScreenObject?.Id})");
            OnFinished();
            // The selection is read after OnFinished and passed as it stands then.
            mCallback?.Invoke(Manager.SelectedScreenObject);
        }
        #endregion
    }
}
