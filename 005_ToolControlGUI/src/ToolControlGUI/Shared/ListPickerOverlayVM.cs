/*
 * Builds its commands through the CommandFactory. SelectCommand is enabled only while SelectedItem
 * is non-null, and both commands end through Finish, which finishes the overlay first and then
 * calls the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GuiShared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared
{
    //  A list to pick one item from, the current one selected first; the callback gets the pick, or null when cancelled
    public class ListPickerOverlayVM : AbstractOverlayVM
    {
        private readonly Action<IScreenObject> mCallback;
        private NameId mSelectedItem;

        public ListPickerOverlayVM(IDisplayManagerInfo info, string title, List<NameId> items, int? selectedId, Action<IScreenObject> callback)
            : base(info)
        {
            mCallback = callback;
            Title = title;
            Items = items;
            // A null or unmatched selectedId leaves nothing selected, so Select stays disabled
            // until the user picks an item; with duplicate ids, the first match wins.
            mSelectedItem = items.FirstOrDefault(i => i.Id == selectedId);
            SelectCommand = info.CommandFactory.Create(x => Finish(SelectedItem), this, vm => vm.SelectedItem, item => item != null, ConditionLocations.SelectCommand, HandlerType.DisplayOverlay, true);
            CancelCommand = info.CommandFactory.Create(x => Finish(null), ConditionLocations.CancelCommand, HandlerType.DisplayOverlay, true);
        }

        public string Title { get; }
        public List<NameId> Items { get; }
        public ICommand SelectCommand { get; }
        public ICommand CancelCommand { get; }

        public NameId SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private void Finish(NameId selection)
        {
            // The overlay is marked finished before the callback sees the result.
            OnFinished();
            mCallback?.Invoke(selection);
        }
    }
}
