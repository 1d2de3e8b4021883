/*
 * Selection toggles items in place and keeps at most MaxSelectableItems selected; with a limit of
 * one a new pick replaces the old, and with acceptOnSelect a pick submits at once. Accept hands
 * the callback a new list of the selected items in Items order, Cancel hands it null, and both
 * mark the overlay finished before calling back. Accept is enabled by at least one selection
 * unless empty selections are allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    //  A list of choices over the screen: up to maxSelectableItems are chosen, Accept gives them to the callback, Cancel gives null
    public class MultiItemSelectVM : AbstractOverlayVM
    {
        private readonly Action<List<IScreenObject>> mCallback;
        private readonly bool mAllowEmptySelection;
        private readonly bool mAcceptOnSelect;

        public MultiItemSelectVM(IDisplayManagerInfo info, string title, IEnumerable<SelectableScreenObject> items, Action<List<IScreenObject>> callback,
            bool isCancelable = true, bool showSelectionCount = false, bool selectedItemTextWrapping = false, int maxSelectableItems = 1, int columnCount = 1,
            bool allowEmptySelection = false, string noItemsWarning = null,
            HorizontalAlignment warningHorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment warningVerticalAlignment = VerticalAlignment.Center,
            int inactivityTimeoutSeconds = 0, bool acceptOnSelect = false)
            : base(info, inactivityTimeoutSeconds)
        {
            Title = title;
            // A null item sequence becomes an empty list, which also turns on NoItemsWarning.
            Items = new ObservableCollection<SelectableScreenObject>(items ?? Enumerable.Empty<SelectableScreenObject>());
            mCallback = callback;
            IsCancelable = isCancelable;
            ShowSelectionCount = showSelectionCount;
            SelectedItemTextWrapping = selectedItemTextWrapping;
            MaxSelectableItems = maxSelectableItems;
            ColumnCount = columnCount;
            mAllowEmptySelection = allowEmptySelection;
            mAcceptOnSelect = acceptOnSelect;
            // The warning is kept only when there is nothing to choose; with any items it is null
            // whatever was passed.
            NoItemsWarning = Items.Count == 0 ? noItemsWarning : null;
            WarningHorizontalAlignment = warningHorizontalAlignment;
            WarningVerticalAlignment = warningVerticalAlignment;

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MultiItemSelect_SelectCommand, HandlerType.Feedback, true)
            {
                ExecuteDelegate = x => SelectCommandExecute((SelectableScreenObject)x)
            };
            AcceptCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MultiItemSelect_AcceptCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => mAllowEmptySelection || SelectionCount > 0,
                ExecuteDelegate = x => Finish(Items.Where(i => i.IsSelected).Cast<IScreenObject>().ToList(), OverlayFinishTypes.Submitted)
            };
            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.CancelCommand, HandlerType.Feedback, true)
            {
                CanExecuteDelegate = x => IsCancelable,
                ExecuteDelegate = x => Finish(null, OverlayFinishTypes.Cancelled)
            };
        }

        public string Title { get; }
        public ObservableCollection<SelectableScreenObject> Items { get; }
        public bool IsCancelable { get; }
        public bool ShowSelectionCount { get; }
        public bool SelectedItemTextWrapping { get; }
        public int MaxSelectableItems { get; }
        public int ColumnCount { get; }
        public string NoItemsWarning { get; }
        public HorizontalAlignment WarningHorizontalAlignment { get; }
        public VerticalAlignment WarningVerticalAlignment { get; }
        /// <summary>
        /// Counted fresh on each read; the view learns of changes only through the explicit
        /// notification in SelectCommandExecute.
        /// </summary>
        public int SelectionCount => Items.Count(i => i.IsSelected);

        public ICommand SelectCommand { get; }
        public ICommand AcceptCommand { get; }
        public ICommand CancelCommand { get; }

        private void SelectCommandExecute(SelectableScreenObject item)
        {
            // Every tap, including one that is refused, restarts the inactivity timeout.
            ResetInactivityTimer();
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }
            else
            {
                // With a limit of one, all others are cleared first, so the count below is zero
                // and the tap swaps the selection instead of being refused.
                if (MaxSelectableItems == 1)
                {
                    foreach (var other in Items.Where(i => i.IsSelected))
                    {
                        other.IsSelected = false;
                    }
                }
                // For larger limits a full selection refuses the tap: with a limit of 3 and three
                // chosen, a fourth tap is logged and ignored. A limit of zero or less refuses
                // every tap.
                if (SelectionCount >= MaxSelectableItems)
                {
                    Log.Write("Selection already holds " + MaxSelectableItems + " items");
                    return;
                }
                item.IsSelected = true;
                if (mAcceptOnSelect)
                {
                    // Submission goes through AcceptCommand, so whatever that command checks and
                    // does applies; this path returns without raising SelectionCount.
                    AcceptCommand.Execute(null);
                    return;
                }
            }
            OnPropertyChanged(nameof(SelectionCount));
        }

        private void Finish(List<IScreenObject> selection, OverlayFinishTypes finishType)
        {
            Log.Write("Selection " + finishType + ": " + (selection == null ? "none" : string.Join(", ", selection.Select(s => s.Id))));
            FinishType = finishType;
            // The overlay is finished before the callback runs, so the callback sees FinishType
            // already set.
            OnFinished();
            mCallback?.Invoke(selection);
        }
    }
}
