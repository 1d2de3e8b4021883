/*
 * Base for a filterable combo box of screen objects: the subclass supplies all items and reloads
 * single items by id. Items are sorted by display name, shown through a view filtered by the typed
 * text, and kept current by an update event that reinserts one item at its sorted place. A pick,
 * or an update that replaces the picked item, raises SelectedItem and calls the change action;
 * Dispose drops the event subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Common;
using Common.EventAggregator.Events;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    public abstract class AbstractComboBoxFilterVM : NotifyPropertyChangedBase, IDisposable
    {
        private readonly Action mChanged;
        private readonly PubSubEvent<int> mUpdateEvent;
        private readonly ObservableCollection<IScreenObject> mItems;
        private readonly MultiTermFilter mFilter = new MultiTermFilter(null);
        private IScreenObject mSelectedItem;
        protected readonly IDisplayManagerInfo mInfo;
        protected readonly bool mIncludeDeactivated;

        protected AbstractComboBoxFilterVM(IDisplayManagerInfo info, Action changed, PubSubEvent<int> updateEvent, IScreenObject selectedItem = null, bool includeDeactivated = false)
        {
            mInfo = info;
            mChanged = changed;
            mUpdateEvent = updateEvent;
            mIncludeDeactivated = includeDeactivated;
            // GetAllItems runs from the base constructor, before any subclass constructor body, so
            // it may rely only on the fields set above.
            mItems = new ObservableCollection<IScreenObject>(GetAllItems().OrderBy(x => x.DisplayName));
            // Matching by Id stores the list's own instance, which the reference checks rely on;
            // no match leaves null.
            mSelectedItem = selectedItem == null ? null : mItems.FirstOrDefault(x => x.Id == selectedItem.Id);
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ItemsView = new CollectionViewSource { Source = mItems }.View;
                ItemsView.Filter = x => mFilter.IsMatch(((IScreenObject)x).DisplayName ?? string.Empty);
            });
            mUpdateEvent?.Subscribe(OnItemUpdated, ThreadOption.UIThread, true);
        }

        public ICollectionView ItemsView { get; private set; }

        public IScreenObject SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                if (ReferenceEquals(value, mSelectedItem))
                {
                    return;
                }
                mSelectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                mChanged?.Invoke();
            }
        }

        public string FilterText
        {
            get { return mFilter.FilterText; }
            set
            {
                mFilter.Refresh(value);
                OnPropertyChanged(nameof(FilterText));
                ItemsView.RefreshOnUIThread();
            }
        }

        protected abstract IEnumerable<IScreenObject> GetAllItems();

        protected abstract IScreenObject GetUpdatedItem(int itemId);

        private void OnItemUpdated(int itemId)
        {
            IScreenObject updated = GetUpdatedItem(itemId);
            IScreenObject old = mItems.FirstOrDefault(x => x.Id == itemId);
            if (old != null)
            {
                mItems.Remove(old);
            }
            if (updated != null)
            {
                // The index counts the leading items that sort at or before the new name: for A,
                // C, D and an updated B it is 1; equal names go after.
                int index = mItems.TakeWhile(x => string.Compare(x.DisplayName, updated.DisplayName, StringComparison.CurrentCulture) <= 0).Count();
                mItems.Insert(index, updated);
            }
            // The selection moves only if the removed item was selected, to the new instance or to
            // null.
            if (old != null && ReferenceEquals(old, mSelectedItem))
            {
                SelectedItem = updated;
            }
        }

        public void Dispose()
        {
            mUpdateEvent?.Unsubscribe(OnItemUpdated);
        }
    }
}
