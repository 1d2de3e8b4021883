/*
 * Base overlay for choosing a subset of tools from two bound lists. The constructor fills the
 * not-selected list from the given tools and moves any preselected ones across. Select and Clear
 * move one tool each way, Select All moves every remaining tool, and each move resets the
 * inactivity timer. Finish ends the overlay as submitted and Cancel ends it as cancelled;
 * OnFinished then hands the callback either the selected list or null. Subclasses can change
 * selecting, finishing and the edit-instance commands through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Selectors
{
    //  Two lists of tools: choosing one moves it to the selected list, choosing a selected one moves it back; Finish accepts the selection
    public abstract class ToolSelectVM<T> : AbstractOverlayVM where T : IToolDisplay
    {
        protected ToolSelectVM(IDisplayManagerInfo info, string title, string notSelectedHeader, string selectedHeader, string finishText,
            IEnumerable<T> tools, int inactivityTimeoutSeconds = 0, IEnumerable<T> preselectedTools = null, Action<List<T>> selectedCallback = null)
            : base(info, inactivityTimeoutSeconds)
        {
            mSelectedCallback = selectedCallback;
            Title = title;
            NotSelectedHeader = notSelectedHeader;
            SelectedHeader = selectedHeader;
            FinishText = finishText;
            // A null tool list gives an empty not-selected list.
            NotSelectedCollection = new ObservableCollectionRange<T>(tools ?? Enumerable.Empty<T>());
            SelectedCollection = new ObservableCollectionRange<T>();
            // The add happens whatever Remove returns, so a preselected tool that is not among the
            // tools still shows as selected.
            foreach (T tool in preselectedTools ?? Enumerable.Empty<T>())
            {
                NotSelectedCollection.Remove(tool);
                SelectedCollection.Add(tool);
            }

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => SelectCommandExecute((T)x)
            };
            ClearCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelect_ClearCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => ClearCommandExecute((T)x)
            };
            FinishCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelect_FinishCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => FinishCommandCanExecute(),
                ExecuteDelegate = x => FinishCommandExecute()
            };
            // Select All reuses the select command's condition location.
            SelectAllCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => SelectAllCommandExecute()
            };
            // Ending as Cancelled makes OnFinished pass null to the callback.
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => HardCancel(OverlayFinishTypes.Cancelled)
            };
            // Lets the view reset the timer on user activity without moving any tool.
            ResetInactivityTimerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ResetInactivityTimerCommand)
            {
                ExecuteDelegate = x => ResetInactivityTimer()
            };
        }

        public string Title { get; }
        public string NotSelectedHeader { get; }
        public string SelectedHeader { get; }
        public string FinishText { get; }

        private readonly Action<List<T>> mSelectedCallback;

        public ObservableCollectionRange<T> NotSelectedCollection { get; }
        public ObservableCollectionRange<T> SelectedCollection { get; }

        public ICommand SelectCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ResetInactivityTimerCommand { get; }

        /// <summary>
        /// By default, editing a tool in either list moves it, unless a subclass supplies its own
        /// command.
        /// </summary>
        public virtual ICommand EditNotSelectedInstanceCommand => SelectCommand;
        public virtual ICommand EditSelectedInstanceCommand => ClearCommand;

        protected virtual void SelectCommandExecute(T tool)
        {
            ResetInactivityTimer();
            Move(tool, NotSelectedCollection, SelectedCollection);
        }

        protected void ClearCommandExecute(T tool)
        {
            ResetInactivityTimer();
            Move(tool, SelectedCollection, NotSelectedCollection);
        }

        //  the lists are bound: they change on the UI thread (a certification check answers from the background), then Finish is asked again
        private void Move(T tool, ObservableCollectionRange<T> from, ObservableCollectionRange<T> to)
        {
            // The tool is added only when Remove succeeded, so a tool missing from the source list
            // is never duplicated in the target.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                if (from.Remove(tool))
                {
                    to.Add(tool);
                }
            });
            // Refreshes the commands after the move so Finish and the others are evaluated again.
            ThreadHelper.RefreshCommandCanExecute();
        }

        protected virtual void SelectAllCommandExecute()
        {
            // Iterates a copy because each select removes from NotSelectedCollection. Each call
            // goes through the virtual SelectCommandExecute, so any subclass check applies to
            // every tool.
            foreach (T tool in NotSelectedCollection.ToList())
            {
                SelectCommandExecute(tool);
            }
        }

        protected virtual void FinishCommandExecute()
        {
            AcceptResults();
        }

        protected virtual bool FinishCommandCanExecute()
        {
            // Finish stays enabled until the overlay has finished.
            return !IsFinished;
        }

        //  The selection is taken: the overlay ends as submitted
        protected virtual void AcceptResults()
        {
            FinishType = OverlayFinishTypes.Submitted;
            OnFinished();
        }

        //  The callback is given the selected tools when the selection is taken, null when the overlay ends otherwise
        protected override void OnFinished()
        {
            // IsFinished is read before the base call; if it was already true, the callback is
            // skipped, so it runs at most once per finish.
            bool wasFinished = IsFinished;
            base.OnFinished();
            if (!wasFinished)
            {
                // Submitting passes a new list copied from the selection, so later changes to the
                // collection don't reach the caller; any other finish type passes null.
                mSelectedCallback?.Invoke(FinishType == OverlayFinishTypes.Submitted ? SelectedCollection.ToList() : null);
            }
        }
    }
}
