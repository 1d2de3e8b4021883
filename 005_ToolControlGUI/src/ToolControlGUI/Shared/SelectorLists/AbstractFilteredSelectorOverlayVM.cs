/*
 * Overlay that shows a filter combo box and closes as soon as an item is picked, passing that item
 * to the callback; Cancel closes without calling it. The subclass builds the filter in
 * GetMakeFilter and receives OnFilterChanged as its change action. Both close paths dispose the
 * filter before finishing.
 */
using System;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    public abstract class AbstractFilteredSelectorOverlayVM : AbstractOverlayVM
    {
        private readonly Action<IScreenObject> mCallback;

        protected AbstractFilteredSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
            : base(info)
        {
            mCallback = callback;
            // GetMakeFilter is called from the base constructor, before the subclass constructor
            // body runs.
            Filter = GetMakeFilter(OnFilterChanged);
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocation_CancelCommand, HandlerType.FirstError)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => Close()
            };
        }

        public abstract string Title { get; }

        public AbstractComboBoxFilterVM Filter { get; }

        public ICommand CancelCommand { get; }

        protected abstract ConditionLocations ConditionLocation_CancelCommand { get; }

        protected abstract AbstractComboBoxFilterVM GetMakeFilter(Action changeCallback);

        private void OnFilterChanged()
        {
            // A selection cleared to null, as when an update removes the chosen item, leaves the
            // overlay open.
            if (Filter?.SelectedItem == null)
            {
                return;
            }
            mCallback?.Invoke(Filter.SelectedItem);
            Close();
        }

        private void Close()
        {
            Filter.Dispose();
            OnFinished();
        }
    }
}
