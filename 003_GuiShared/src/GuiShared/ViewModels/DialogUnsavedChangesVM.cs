/*
 * Each button records its answer in mAnswer and finishes the overlay, and OnFinished then hands
 * mAnswer to the callback. If OnFinished runs without a button press, mAnswer is still at its null
 * default, so the callback gets null.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.ViewModels
{
    //  Asks what to do with unsaved changes; the callback gets true to save them, false to drop them, null to stay (also when it is cancelled)
    public class DialogUnsavedChangesVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        private Action<bool?> mCallback;
        private bool? mAnswer;

        public DialogUnsavedChangesVM(IDisplayManagerBase info, Action<bool?> callback, string changesType = null)
            : base(info)
        {
            Message = string.IsNullOrWhiteSpace(changesType) ? GUIStrings.UnsavedChangesWarning : $"{GUIStrings.UnsavedChangesWarning}: {changesType}";
            mCallback = callback;
            SaveCommand = info.CommandFactory.Create(x => Answer(true), ConditionLocations.UnsavedChanges, HandlerType.DisplayOverlay_Background, true);
            DiscardCommand = info.CommandFactory.Create(x => Answer(false), ConditionLocations.UnsavedChanges, HandlerType.DisplayOverlay_Background, true);
            CancelCommand = info.CommandFactory.Create(x => Answer(null), ConditionLocations.UnsavedChanges, HandlerType.DisplayOverlay_Background, true);
        }

        public string Message { get; }
        public ICommand SaveCommand { get; }
        public ICommand DiscardCommand { get; }
        public ICommand CancelCommand { get; }

        private void Answer(bool? answer)
        {
            Log.Write($"Unsaved changes answer: {answer?.ToString() ?? "stay"}");
            // Must be set before OnFinished, which reads it when it invokes the callback.
            mAnswer = answer;
            OnFinished();
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            // Interlocked.Exchange takes and clears the callback in one atomic step, so even if
            // OnFinished runs twice or on two threads at once, the callback fires only once.
            Interlocked.Exchange(ref mCallback, null)?.Invoke(mAnswer);
        }
    }
}
