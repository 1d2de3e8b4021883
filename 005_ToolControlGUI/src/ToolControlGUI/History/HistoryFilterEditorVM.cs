/*
 * View model for an overlay that edits a history event stream request. The caller's current
 * request and an optional alternative are offered as choices, and the date range starts from the
 * current request. Accept clones the selected choice, writes the edited start and end dates into
 * the clone and passes it to the callback; Cancel passes null. In both cases OnFinished runs
 * before the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlGUI.Shared;

namespace ToolControlGUI.History {
   public class HistoryFilterEditorVM : AbstractOverlayVM {
      private readonly WcfDbEventStreamRequest mInitialValues;
      private readonly Action<WcfDbEventStreamRequest> mCallback;
      /// <summary>
      /// Defaults to 0, the current request.
      /// </summary>
      private int mSelectedChoiceIndex;

      public HistoryFilterEditorVM(IDisplayManagerInfo info, WcfDbEventStreamRequest currentValue, WcfDbEventStreamRequest altValue, Action<WcfDbEventStreamRequest> callback) : base(info) {
         mCallback = callback;
         mInitialValues = currentValue;
         // The dates come only from currentValue, and changing SelectedChoiceIndex does not reload
         // them.
         StartDate = currentValue.StartTime;
         EndDate = currentValue.EndTime;

         // Index 0 is always currentValue; index 1 exists only when altValue is non-null.
         ValueChoices = new List<WcfDbEventStreamRequest>();
         ValueChoices.Add(currentValue);
         if(altValue != null)
            ValueChoices.Add(altValue);

         CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryFilterEditorVM_Cancel) {
            CanExecuteDelegate = x => { return true; },
            ExecuteDelegate = x => { CancelExecute(); }
         };
         AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.HistoryFilterEditorVM_Accept) {
            CanExecuteDelegate = x => { return true; },
            ExecuteDelegate = x => { AcceptExecute(); }
         };
      }

      public List<WcfDbEventStreamRequest> ValueChoices { get; }
      public int SelectedChoiceIndex {
         get { return mSelectedChoiceIndex; }
         set { mSelectedChoiceIndex = value; OnPropertyChanged(); }
      }
      private DateTime mStartDate;
      public DateTime StartDate {
         get { return mStartDate; }
         set { mStartDate = value; OnPropertyChanged(); }
      }
      private DateTime mEndDate;
      public DateTime EndDate {
         get { return mEndDate; }
         set { mEndDate = value; OnPropertyChanged(); }
      }

      public ICommand AcceptCommand { get; }
      public ICommand CancelCommand { get; }
      private void AcceptExecute() {
         // The edited dates override the chosen request's own times. Picking the alternative, for
         // example, keeps its other fields but takes StartDate and EndDate from the editor.
         WcfDbEventStreamRequest result = ValueChoices[mSelectedChoiceIndex].Clone();
         result.StartTime = StartDate;
         result.EndTime = EndDate;
         Finish(result);
      }
      private void CancelExecute() {
         Finish(null);
      }
      private void Finish(WcfDbEventStreamRequest result) {
         OnFinished();
         mCallback?.Invoke(result);
      }
   }
}
