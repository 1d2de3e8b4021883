using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControl.Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Selectors
{
    //  Two lists of tools: choosing one moves it to the selected list, choosing a selected one moves it back; Finish accepts the selection
    public abstract class ToolSelectVM<T> : AbstractOverlayVM where T : IToolDisplay
    {
        protected ToolSelectVM(IDisplayManagerInfo info, string title, string notSelectedHeader, string selectedHeader, string finishText,
            IEnumerable<T> tools, int inactivityTimeoutSeconds = 0)
            : base(info, inactivityTimeoutSeconds)
        {
            Title = title;
            NotSelectedHeader = notSelectedHeader;
            SelectedHeader = selectedHeader;
            FinishText = finishText;
            NotSelectedCollection = new ObservableCollection<T>(tools ?? Enumerable.Empty<T>());
            SelectedCollection = new ObservableCollection<T>();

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
                ExecuteDelegate = x => AcceptResults()
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => HardCancel(OverlayFinishTypes.Cancelled)
            };
            ResetInactivityTimerCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ResetInactivityTimerCommand)
            {
                ExecuteDelegate = x => ResetInactivityTimer()
            };
        }

        public string Title { get; }
        public string NotSelectedHeader { get; }
        public string SelectedHeader { get; }
        public string FinishText { get; }

        public ObservableCollection<T> NotSelectedCollection { get; }
        public ObservableCollection<T> SelectedCollection { get; }

        public ICommand SelectCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ResetInactivityTimerCommand { get; }

        public virtual ICommand EditNotSelectedInstanceCommand => SelectCommand;
        public virtual ICommand EditSelectedInstanceCommand => ClearCommand;

        protected void SelectCommandExecute(T tool)
        {
            ResetInactivityTimer();
            if (NotSelectedCollection.Remove(tool))
            {
                SelectedCollection.Add(tool);
            }
        }

        protected void ClearCommandExecute(T tool)
        {
            ResetInactivityTimer();
            if (SelectedCollection.Remove(tool))
            {
                NotSelectedCollection.Add(tool);
            }
        }

        protected virtual bool FinishCommandCanExecute()
        {
            return !IsFinished;
        }

        //  The selection is taken: the overlay ends as submitted
        protected virtual void AcceptResults()
        {
            FinishType = OverlayFinishTypes.Submitted;
            OnFinished();
        }
    }
}
